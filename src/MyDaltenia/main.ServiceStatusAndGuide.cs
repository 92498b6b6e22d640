/*
 * Loads and shows the user's service usage, account balance and profile picture, offers debt
 * payment and a support call, and runs a first-use guided tour. LoadUsage works on background
 * threads and retries each request once after Relogin when the server reports a logged-out
 * session. It posts every view change back through RunOnUiThread and keeps the last status in the
 * shared sStatus field. ShowAccountStatus fills the menu and the main screen from
 * SessionInfo.CurrentUser. AppGuide starts the showcase chain only while SessionInfo.FirstUsage is
 * set, and each step hides showcaseView before the next step replaces it.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SharpShowcaseView;
using SharpShowcaseView.Targets;
using System;
using System.Threading;
using Uri = Android.Net.Uri;
namespace MyDaltenia
{
	public partial class main : AppCompatActivity, ILocationListener, Android.Animation.Animator.IAnimatorListener, IOnShowcaseEventListener
	{
		/// <summary>
		/// Runs on the UI thread: it resets the usage views synchronously, then hands both network
		/// requests to threads. Any exception is caught and its message kept locally, so a missing
		/// view only skips its own block.
		/// </summary>
		private void LoadUsage()
		{
			try
			{
				// The progress bar stays visible until a successful status response hides it. On
				// failure it is left showing.
				FindViewById(Resource.Id.progressBar).Visibility = ViewStates.Visible;
				TextView lbl = (TextView)FindViewById(Resource.Id.txtExpireDate);
				FindViewById(Resource.Id.layoutExpireDate).Visibility = ViewStates.Gone;
				lbl.Text = "";
				TextView serviceName = (TextView)this.FindViewById(Resource.Id.txtServicePackageNameResult);
				serviceName.Text = "";
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}

			try
			{
				// Shows the cached picture from an earlier load at once, so the header is not
				// blank while the new photo downloads. The same drawable also goes into the drawer
				// menu's pic view.
				if (LastProfilePicture != null)
				{
					iv = FindViewById<ImageView>(Resource.Id.txtPicture);
					iv.SetImageDrawable(LastProfilePicture);
					LastProfilePicture = iv.Drawable;
					try
					{
						menu.FindViewById<ImageView>(Resource.Id.pic).SetImageDrawable(LastProfilePicture);
					}
					catch (Exception ee)
					{
						string MM = ee.Message;
					}
				}
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}

			try
			{
				// Outer worker thread, so that neither request blocks the UI thread.
				new Thread(new ThreadStart(delegate ()
				{
					try
					{
						try
						{
							// The photo is fetched on its own nested thread, so the status request
							// below starts without waiting for the image download.
							new Thread(new ThreadStart(delegate ()
							{
								try
								{
									WCFRestClient.WCFRequest wc = new WCFRestClient.WCFRequest();
									wc.Function = "LoadPhoto?T=" + SessionInfo.Token;
									wc.Method = WCFRestClient.Methods.GET;
									var DR = rClient.Execute<DefaultResponse>(wc);
									// On a logged-out reply, Relogin runs and the request is sent
									// once more. Function is rebuilt first because the URL carries
									// SessionInfo.Token, which the relogin may replace.
									if (DR.LogedOut)
									{
										Relogin(false);
										wc.Function = "LoadPhoto?T=" + SessionInfo.Token;
										DR = rClient.Execute<DefaultResponse>(wc);
									}
									if (DR.ok)
									{
										// DR.Message holds the image address, with RenewID
										// appended as a query value. The using block disposes
										// btmp, and only the cropped bitmap is handed to the UI
										// callback.
										using (var btmp = WCFRestClient.GetBitmap(DR.Message + "?" + SessionInfo.RenewID, this))
										{
											var cropped = Tools.getCroppedBitmap(btmp);
											RunOnUiThread(delegate ()
											{
												try
												{
													iv = FindViewById<ImageView>(Resource.Id.txtPicture);
													iv.SetImageBitmap(cropped);
													// Caching iv.Drawable lets the next LoadUsage call
													// show this picture right away.
													LastProfilePicture = iv.Drawable;
													try
													{
														menu.FindViewById<ImageView>(Resource.Id.pic).SetImageBitmap(cropped);
													}
													catch (Exception ee)
													{
														string MM = ee.Message;
													}
												}
												catch (Exception ee)
												{
													string MM = ee.Message;
												}
											});
											// Keeps the worker inside the using block for one more
											// second after the UI update is queued, which delays
											// the disposal of btmp.
											Thread.Sleep(1000);
										}
									}
									else
									{
										// A failure message equal to "NotExist" shows no dialog.
										// Any other failure text is shown to the user.
										if (DR.Message != "NotExist")
										{
											ShowMessage(DR.Message, "بارگذاری تصویر", "تایید", "", "", MsgButtons.OK);
										}
									}
								}
								catch (Exception ee)
								{
									string MM = ee.Message;
								}
							})).Start();
						}
						catch (Exception ee)
						{
							string MM = ee.Message;
						}
						WCFRestClient.WCFRequest wc2 = new WCFRestClient.WCFRequest();
						wc2.Function = "GetServiceStatus?T=" + SessionInfo.Token;
						wc2.Method = WCFRestClient.Methods.GET;
						// The result is stored in the field sStatus, which the UI callback below
						// reads and adjusts.
						sStatus = rClient.Execute<ServiceStatus>(wc2);
						if (sStatus.LogedOut)
						{
							Relogin(false);
							wc2.Function = "GetServiceStatus?T=" + SessionInfo.Token;
							sStatus = rClient.Execute<ServiceStatus>(wc2);
						}
						if (sStatus.ok)
						{
							RunOnUiThread(delegate ()
							{
								try
								{
									TextView lbl = (TextView)this.FindViewById(Resource.Id.txtExpireDate);
									FindViewById(Resource.Id.layoutExpireDate).Visibility = ViewStates.Visible;
									TextView lbl1 = (TextView)this.FindViewById(Resource.Id.txtExpireRemain);
									FindViewById(Resource.Id.progressBar).Visibility = ViewStates.Gone;
									TextView serviceName = (TextView)this.FindViewById(Resource.Id.txtServicePackageNameResult);
									serviceName.Text = sStatus.ServiceName;
									// Clamping keeps the used amount non-negative, and forcing a
									// zero Total to 1 avoids division by zero. Example: Total 2000
									// and Remain 500 give perc 75. Remain 2500 with Total 2000
									// raises Total to 2500, which gives 0.
									if (sStatus.Remain > sStatus.Total)
										sStatus.Total = sStatus.Remain;
									if (sStatus.Total == 0)
										sStatus.Total = 1;
									long perc = (((sStatus.Total - sStatus.Remain) * 100 ) / sStatus.Total);
									bool ZeroService = false;
									bool OverService = false;
									// Fewer than 5 days left makes the day label flash with the
									// expBkg animation and sets ZeroService. At exactly 0 days it
									// shows RemainDate instead of a day count.
									if (sStatus.RemainDay < 5)
									{
										if (sStatus.RemainDay == 0)
										{
											lbl1.Text = sStatus.RemainDate;
											lbl1.SetBackgroundResource(Resource.Drawable.expBkg);
											((AnimationDrawable)lbl1.Background).Start();
											ZeroService = true;
										}
										else
										{
											lbl1.Text = sStatus.RemainDay.ToString() + " روز دیگر";
											lbl1.SetBackgroundResource(Resource.Drawable.expBkg);
											((AnimationDrawable)lbl1.Background).Start();
											ZeroService = true;
										}
									}
									else
									{
										lbl1.Text = sStatus.RemainDay.ToString() + " روز دیگر";
										lbl1.SetBackgroundColor(Color.Transparent);
									}
									// A remaining amount under 500 (shown as megabytes) makes the
									// traffic label flash and sets OverService. Both flags are
									// passed to AddQuickPromotion.
									if (sStatus.Remain < 500)
									{
										lbl.SetBackgroundResource(Resource.Drawable.expBkg);
										((AnimationDrawable)lbl.Background).Start();
										OverService = true;
									}
									else
									{
										lbl.SetBackgroundColor(Color.Transparent);
									}
									// Amounts above 1024 MB are shown in gigabytes, rounded to two
									// places. A '/' decimal separator is turned into '.'. Example:
									// 2560 becomes 2.5.
									if (sStatus.Remain > 1024)
									{
										double st = Convert.ToDouble(sStatus.Remain) / 1024D;
										lbl.Text = Math.Round(st, 2).ToString().Replace("/", ".") + " گیگابایت";
									}
									else
									{
										lbl.Text = sStatus.Remain + " مگابایت";
									}
									try
									{
										AddQuickPromotion(OverService, ZeroService);
										// The usage bar runs on a 0–1000 scale for finer steps.
										// Example: Total 2000 and Remain 500 give (1500*1000)/2000
										// = 750.
										int step = Convert.ToInt32(((sStatus.Total - sStatus.Remain) * 1000) / sStatus.Total);
										FindViewById<ProgressBar>(Resource.Id.expPb).Max = 1000;
										FindViewById<ProgressBar>(Resource.Id.expPb).Progress = 0;
										try
										{
											// Shown only when the status includes the FireCracker
											// add-on. fcStep is the percent used. A Traffic of 0
											// throws on the division, and the catch then leaves
											// AdditionalServiceLayout in its previous state.
											if (sStatus.UsingFireCracker)
											{
												int fcStep = Convert.ToInt32((sStatus.FireCracker.Used * 100) / sStatus.FireCracker.Traffic);
												FindViewById<ProgressBar>(Resource.Id.pgFc).Max = 100;
												FindViewById<ProgressBar>(Resource.Id.pgFc).Progress = fcStep;
												string trafic = "";
												System.Globalization.CultureInfo enUS = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
												// Totals above 1024 MB become gigabytes. "0.00" with
												// en-US always gives exactly two decimals, so the
												// split-and-trim keeps that form. Example: 1536
												// gives 1.5, shown as "1.50".
												if (sStatus.FireCracker.Traffic > 1024)
												{
													double gigabytes = Math.Round(Convert.ToDouble(sStatus.FireCracker.Traffic) / 1024D, 2);
													string formatted = gigabytes.ToString("0.00", enUS).Replace("/", ".");
													if (gigabytes.ToString().Contains("."))
													{
														string decimals = "";
														if (gigabytes.ToString("0.00", enUS).Replace("/", ".").Split('.')[1].Length > 2)
														{
															decimals = gigabytes.ToString("0.00", enUS).Replace("/", ".").Split('.')[1].Substring(0, 2);
														}
														else
														{
															decimals = gigabytes.ToString("0.00", enUS).Replace("/", ".").Split('.')[1];
														}
														formatted = gigabytes.ToString("0.00", enUS).Replace("/", ".").Split('.')[0] + "." + decimals;
													}
													trafic = formatted + " گیگابایت";
												}
												else
												{
													trafic = sStatus.FireCracker.Traffic + " مگابایت";
												}
												string remain = "";
												// The remaining traffic is Traffic minus Used,
												// formatted the same way. Example: Traffic 3072 and
												// Used 1024 leave 2048, shown as "2.00".
												if ((sStatus.FireCracker.Traffic - sStatus.FireCracker.Used) > 1024)
												{
													double gigabytes =  Math.Round(Convert.ToDouble(sStatus.FireCracker.Traffic - sStatus.FireCracker.Used) / 1024D, 2);
													string formatted = gigabytes.ToString("0.00", enUS).Replace("/", ".");
													if (gigabytes.ToString("0.00", enUS).Replace("/", ".").Contains("."))
													{
														string decimals = "";
														if (gigabytes.ToString("0.00", enUS).Replace("/", ".").Split('.')[1].Length > 2)
														{
															decimals = gigabytes.ToString("0.00", enUS).Replace("/", ".").Split('.')[1].Substring(0, 2);
														}
														else
														{
															decimals = gigabytes.ToString("0.00", enUS).Replace("/", ".").Split('.')[1];
														}
														formatted = gigabytes.ToString("0.00", enUS).Replace("/", ".").Split('.')[0] + "." + decimals;
													}
													remain = formatted + " گیگابایت";
												}
												else
												{
													remain = (sStatus.FireCracker.Traffic - sStatus.FireCracker.Used) + " مگابایت";
												}
												FindViewById<TextView>(Resource.Id.txtFireCretItems).Text = "فشفشه " + trafic;
												FindViewById<TextView>(Resource.Id.txtFireCretRemain).Text = "باقیمانده:\r\n" + remain;
												FindViewById<TextView>(Resource.Id.txtfireCretDate).Text = sStatus.FireCracker.RemainDate;
												// The add-on panel is made visible only after all
												// three labels are filled.
												FindViewById<FrameLayout>(Resource.Id.AdditionalServiceLayout).Visibility = ViewStates.Visible;
											}
										}
										catch (Exception ee)
										{
											string MM = ee.Message;
										}

										// Animates the bar from 0 up to step. The worker posts an
										// update every 10 ms, and each UI callback raises the
										// shared Per by 10. Once Per passes step, the callback
										// sets the bar to exactly step and Per to step+1, which
										// ends the loop. Example: step 755 goes 0, 10 … 750, then
										// shows 755 and stops.
										int Per = 0;
										new Thread(new ThreadStart(delegate ()
										{
											try
											{
												while (Per <= step)
												{
													RunOnUiThread(delegate ()
													{
														try
														{
															FindViewById<ProgressBar>(Resource.Id.expPb).Progress = Per;
															Per += 10;
															if (Per > step)
															{
																FindViewById<ProgressBar>(Resource.Id.expPb).Progress = step;
																Per = step + 1;
															}
														}
														catch (Exception ee)
														{
															string MM = ee.Message;
														}
													});
													Thread.Sleep(10);
												}
											}
											catch (Exception ee)
											{
												string MM = ee.Message;
											}
										})).Start();
									}
									catch (Exception ee)
									{
										string MM = ee.Message;
									}
								}
								catch (Exception ee)
								{
									string MM = ee.Message;
								}
							});
						}
						else
						{
							// A status reply without ok shows the server's message. The progress
							// bar stays visible.
							ShowMessage(sStatus.Message, "دریافت وضعیت سرویس", "تایید", "", "", MsgButtons.OK);
						}
					}
					catch (Exception ee)
					{
						string MM = ee.Message;
						try
						{
							// Points LastBtn at LoadUsage before the dialog with the retry button
							// is shown, so that action reruns the whole load.
							LastBtn = (b, c) =>
								   LoadUsage();
							ShowMessage("ارتباط با سرور برقرار نشد. لطفا مجدد تلاش نمایید.", "دریافت وضعیت سرویس", "سعی مجدد", "", "", MsgButtons.Do);
						}
						catch (Exception ex)
						{
							string MM1 = ex.Message;
						}
					}
				})).Start();
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
		}
		/// <summary>
		/// Stores in LastBtn1 the action that opens the payment page for Money, then asks for
		/// confirmation. The dialog text uses CurrentUser.Money negated, while the URL uses the
		/// Money argument.
		/// </summary>
		private void PayDebt(long Money)
		{
			try
			{
				LastBtn1 = (b, c) =>
				{
					try
					{
						// The query carries the stored password hash, the user name and the
						// amount. back_url is a percent-encoded app link with action=payment, used
						// for the return trip.
						string url = "https://panel.example/app.php?ndpassword=" + SessionInfo.CurrentUser.ndpasswordHash + "&action=just_pay&username=" + SessionInfo.UserName + "&value=" + Money.ToString() + "&back_url=myhiweb%3A%2F%2Fpanel%3Faction%3Dpayment%26message%3Dmessage_value";

						Intent browserIntent = new Intent(Intent.ActionView);

						browserIntent.SetData(Android.Net.Uri.Parse(url));
						this.StartActivity(browserIntent);
					}
					catch (Exception ee)
					{
						string MM = ee.Message;
					}
				};
				// Formats with thousands separators and removes a trailing ".00" or "/00".
				// Example: Money -150000 gives "150,000".
				string message = "پرداخت مبلغ بدهکاری حساب به میزان " + String.Format("{0:N}", (SessionInfo.CurrentUser.Money * -1)).Replace(".00", "").Replace("/00", "") + " ریال";
				string yes = "پرداخت";
				string no = "لغو";
				// The menu is hidden before the confirmation dialog is shown.
				HideMenu();
				ShowMessage(message, yes, no, yes, "", MsgButtons.YesNo);
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
		}
		/// <summary>
		/// Fills the drawer-menu balance, status and name fields and the main-screen balance from
		/// SessionInfo. Each block has its own try, so a missing view skips only that block.
		/// </summary>
		private void ShowAccountStatus()
		{
			try
			{
				TextView user = (TextView)menu.FindViewById(Resource.Id.txtMoney);
				if (user != null)
				{
					if (SessionInfo.CurrentUser.Money < 0)
					{
						// For a negative balance the minus sign is stripped and written after the
						// number instead. Example: -150000 becomes "150,000- …". The debt
						// background animation is then started.
						user.Text = "حساب: " + String.Format("{0:N}", SessionInfo.CurrentUser.Money).Replace(".00", "").Replace("/00", "").Replace("-","") + "- ریال";
						user.SetBackgroundResource(Resource.Drawable.debt);
						((AnimationDrawable)user.Background).Start();
					}
					else
					{
						user.Text = "حساب: " + String.Format("{0:N}", SessionInfo.CurrentUser.Money).Replace(".00", "").Replace("/00", "") + " ریال";
						user.SetBackgroundResource(Resource.Drawable.mon);
					}
					// With a debt, a click calls PayDebt with the positive amount. Otherwise a
					// click only shows a toast.
					if (SessionInfo.CurrentUser.Money < 0)
					{
						user.Click += (b, c) =>
							PayDebt(SessionInfo.CurrentUser.Money * -1);
					}
					else
					{
						user.Click += (b, c) =>
							Toast.MakeText(this, "اعتبار شما تنها در هنگام منفی بودن قابل افزایش است.", ToastLength.Long).Show();
					}
				}
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
			try
			{
				try
				{
					// The status label is filled only if the menu contains it.
					TextView sit = (TextView)menu.FindViewById(Resource.Id.txtSit);
					if (sit != null)
					{
						sit.Text = "وضعیت حساب: " + SessionInfo.CurrentUser.SitDescription;
					}
				}
				catch (Exception ee)
				{
					string MM = ee.Message;
				}
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
			try
			{
				try
				{
					TextView name = (TextView)menu.FindViewById(Resource.Id.txtFullName);
					TextView user = (TextView)menu.FindViewById(Resource.Id.txtUserName);
					name.Text = SessionInfo.CurrentUser.FullName;
					user.Text = SessionInfo.UserName.ToString();
					// The same balance text and click rule are applied to the main screen's debt
					// label and status picture. Here the sign is kept as formatted.
					ImageView prPic = (ImageView)FindViewById(Resource.Id.txtSatusPic);
					TextView d = (TextView)this.FindViewById(Resource.Id.txtDebtAmount);
					d.Text = "حساب: " + String.Format("{0:N}", SessionInfo.CurrentUser.Money ).Replace(".00", "").Replace("/00", "") + " ریال";
					d.SetBackgroundColor(Color.Transparent);
					if (SessionInfo.CurrentUser.Money < 0)
					{
						d.Click += (b, c) =>
							PayDebt(SessionInfo.CurrentUser.Money * -1);
						prPic.Click += (b, c) =>
							PayDebt(SessionInfo.CurrentUser.Money * -1);
					}
					else
					{
						d.Click += (b, c) =>
							Toast.MakeText(this, "اعتبار شما تنها در هنگام منفی بودن قابل افزایش است.", ToastLength.Long).Show();
						prPic.Click += (b, c) =>
							Toast.MakeText(this, "اعتبار شما تنها در هنگام منفی بودن قابل افزایش است.", ToastLength.Long).Show();
					}

				}
				catch (Exception ee)
				{
					string MM = ee.Message;
				}
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
		}
		/// <summary>
		/// Starts a phone call to the support number. Below API 23 it calls directly. From API 23
		/// on it calls only if CallPhone is already granted. Otherwise it only requests that
		/// permission with RequestCallId, and no call starts here.
		/// </summary>
		private void CallingSupport()
		{

			try
			{
				var uri = Uri.Parse("tel:5555");
				if (Sdk < 23)
				{
					var intent = new Intent(Intent.ActionCall, uri);
					StartActivity(intent);
				}
				else
				{
					if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.CallPhone) == Permission.Granted)
					{
						var intent = new Intent(Intent.ActionCall, uri);
						StartActivity(intent);
					}
					else
					{
						ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.CallPhone }, RequestCallId);
					}
				}

			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
		}
		/// <summary>
		/// Second tour step, which points at lbl1. The target parameter is overwritten, and
		/// together with opt it is only passed on. "Next" hides this showcase and moves to
		/// MenuProfilePicGuid.
		/// </summary>
		private void HomeGuid(ViewTarget target, SharpShowcaseView.ShowcaseView.ConfigOptions opt)
		{
			try
			{
				target = new ViewTarget(Resource.Id.lbl1, this);
				showcaseView = SharpShowcaseView.ShowcaseView.InsertShowcaseView(target, this, "بروزرسانی وضعیت سرویس", "با لمس «آروین» در هر صفحه\u200Cای که هستید به صفحه اصلی بازخواهید گشت و همچنین اطلاعات سرویس شما به\u200Cروزرسانی می\u200Cگردد.", opt);
				try
				{
					// From Lollipop on, the bottom padding is set to the navigation bar height so
					// the showcase content sits above that bar.
					if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
					{
						int x = getNavigationBarHeight(this);
						showcaseView.SetPadding(0, 0, 0, x);
					}
				}
				catch (Exception ee)
				{
					string MM = ee.Message;
				}
				showcaseView.SetButtonText("بعدی");
				showcaseView.OverrideButtonClick((sender1, e1) =>
					{
						try
						{
							showcaseView.Hide();
							MenuProfilePicGuid(target, opt);
						}
						catch (Exception ee)
						{
							string MM = ee.Message;
						}
					});
				showcaseView.SetOnShowcaseEventListener(this);
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
		}
		/// <summary>
		/// Third step. It opens the right-side drawer without animation so that the menu's pic view
		/// is on screen before it is targeted, then chains to MenuDebt.
		/// </summary>
		private void MenuProfilePicGuid(ViewTarget target, SharpShowcaseView.ShowcaseView.ConfigOptions opt)
		{
			try
			{
				showcaseView.Hide();
				DrawerLayout drawer = (DrawerLayout)FindViewById(Resource.Id.top_drawer);
				if (drawer != null)
				{
					drawer.OpenDrawer((int)GravityFlags.Right, false);
				}
				target = new ViewTarget(Resource.Id.pic, this);
				showcaseView = SharpShowcaseView.ShowcaseView.InsertShowcaseView(target, this, "بروزرسانی وضعیت حساب", "با لمس این تصویر می توانید وضعیت و اطلاعات حساب خود را بروز نمایید", opt);
				try
				{
					if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
					{
						int x = getNavigationBarHeight(this);
						showcaseView.SetPadding(0, 0, 0, x);
					}
				}
				catch (Exception ee)
				{
					string MM = ee.Message;
				}
				showcaseView.SetButtonText("بعدی");
				showcaseView.OverrideButtonClick((sender1, e1) =>
					{
						try
						{
							showcaseView.Hide();
							MenuDebt(target, opt);
						}
						catch (Exception ee)
						{
							string MM = ee.Message;
						}
					});
				showcaseView.SetOnShowcaseEventListener(this);
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
		}
		/// <summary>
		/// Last step, which targets versionNumber in the open drawer. Its button hides the
		/// showcase, clears FirstUsage and saves the session with Tools.Save, so AppGuide will not
		/// start the tour again.
		/// </summary>
		private void RefreshGuid(ViewTarget target, SharpShowcaseView.ShowcaseView.ConfigOptions opt)
		{
			try
			{
				showcaseView.Hide();
				DrawerLayout drawer = (DrawerLayout)FindViewById(Resource.Id.top_drawer);
				if (drawer != null)
				{
					drawer.OpenDrawer((int)GravityFlags.Right, false);
				}
				target = new ViewTarget(Resource.Id.versionNumber, this);
				showcaseView = SharpShowcaseView.ShowcaseView.InsertShowcaseView(target, this, "راهنما", "برای مشاهده مجدد راهنما , چند لحظه نسخه نرم افزار را لمس نمایید.", opt);
				try
				{
					if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
					{
						int x = getNavigationBarHeight(this);
						showcaseView.SetPadding(0, 0, 0, x);
					}
				}
				catch (Exception ee)
				{
					string MM = ee.Message;
				}
				// No SetButtonText call here, so the button keeps the showcase library's default
				// text.
				showcaseView.OverrideButtonClick((sender1, e1) =>
					{
						try
						{
							showcaseView.Hide();
							SessionInfo.FirstUsage = false;
							Tools.Save(SessionInfo, this);
						}
						catch (Exception ee)
						{
							string MM = ee.Message;
						}
					});
				showcaseView.SetOnShowcaseEventListener(this);
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
		}
		/// <summary>
		/// Fourth step, which points at the menu balance label txtMoney with the drawer open, then
		/// chains to RefreshGuid.
		/// </summary>
		private void MenuDebt(ViewTarget target, SharpShowcaseView.ShowcaseView.ConfigOptions opt)
		{
			try
			{
				showcaseView.Hide();
				DrawerLayout drawer = (DrawerLayout)FindViewById(Resource.Id.top_drawer);
				if (drawer != null)
				{
					drawer.OpenDrawer((int)GravityFlags.Right, false);
				}
				target = new ViewTarget(Resource.Id.txtMoney, this);
				showcaseView = SharpShowcaseView.ShowcaseView.InsertShowcaseView(target, this, "حساب کاربری", "در صورتی که حساب شما منفی باشد و بدهی داشته باشید , می توانید با لمس این کلید , بدهی خود را پرداخت نمایید.", opt);
				try
				{
					if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
					{
						int x = getNavigationBarHeight(this);
						showcaseView.SetPadding(0, 0, 0, x);
					}
				}
				catch (Exception ee)
				{
					string MM = ee.Message;
				}
				showcaseView.OverrideButtonClick((sender1, e1) =>
					{
						try
						{
							showcaseView.Hide();
							RefreshGuid(target, opt);
						}
						catch (Exception ee)
						{
							string MM = ee.Message;
						}
					});
				showcaseView.SetOnShowcaseEventListener(this);
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
		}

		/// <summary>
		/// Looks up the platform dimension "navigation_bar_height" and returns its size in pixels.
		/// It returns 0 when the identifier is not found.
		/// </summary>
		public static int getNavigationBarHeight(Context context)
		{
			int resourceId = context.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
			if (resourceId > 0)
			{
				return context.Resources.GetDimensionPixelSize(resourceId);
			}
			return 0;
		}
		/// <summary>
		/// Entry to the tour, running only while SessionInfo.FirstUsage is true. One ConfigOptions
		/// with a 2000 ms fade-in and Block set is shared by every later step. The first target is
		/// the profile picture.
		/// </summary>
		private void AppGuide()
		{
			try
			{
				if (SessionInfo.FirstUsage)
				{
					ViewTarget target = new ViewTarget(Resource.Id.txtPicture, this);
					SharpShowcaseView.ShowcaseView.ConfigOptions opt = new SharpShowcaseView.ShowcaseView.ConfigOptions();
					opt.FadeInDuration = 2000;
					opt.Block = true;
					showcaseView = SharpShowcaseView.ShowcaseView.InsertShowcaseView(target, this, "تصویر پروفایل", "با لمس این قسمت، می\u200Cتوانید تصویر خود را آپلود نمایید.", opt);
					try
					{
						if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
						{
							int x = getNavigationBarHeight(this);
							showcaseView.SetPadding(0, 0, 0, x);
						}
					}
					catch (Exception ee)
					{
						string MM = ee.Message;
					}
					showcaseView.SetButtonText("بعدی");
					// Unlike the later steps, this handler has no try of its own.
					showcaseView.OverrideButtonClick((sender, e) =>
						{
							showcaseView.Hide();
							HomeGuid(target, opt);
						});
					showcaseView.SetOnShowcaseEventListener(this);
				}
			}
			catch (Exception ee)
			{
				string MM = ee.Message;
			}
		}
	}
}
