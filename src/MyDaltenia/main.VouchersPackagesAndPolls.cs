/*
 * Builds three server-driven screens for the main activity: a voucher list grouped by category, a
 * list of promotion packages to buy, and a poll overlay. It also refreshes the account info on
 * request. The three screens follow the same path: show a progress dialog, start a background
 * thread, and call a WCF REST endpoint through rClient with SessionInfo.Token in the query. If the
 * response reports LogedOut, they call Relogin(false) and retry once. They then inflate item views
 * and attach them with RunOnUiThread. Both list screens use the CategoryBuyItem layout for each
 * category and expand or collapse it through PromotionSpanClick. Confirmations and errors go
 * through ShowMessage, with the action to run stored beforehand in LastBtn or LastBtn1.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Locations;
using SharpShowcaseView;

namespace MyDaltenia
{
    public partial class main : AppCompatActivity, ILocationListener,
        Android.Animation.Animator.IAnimatorListener, IOnShowcaseEventListener
    {
        /// <summary>
        /// Replaces the content view with the voucher page, then fills VouchersPlaceHolder1 with
        /// one expandable block per category. Each voucher row asks for confirmation and then
        /// activates its code on the server.
        /// </summary>
        void LoadVouchers()
        {
            // The layout is set first because every FindViewById below searches the current
            // content view, and Menu() is called only once the new view is in place.
            SetContentView(Resource.Layout.VouchersPage);
            Menu();
            SessionInfo.NavPage = 9;
            // The page-level BtnActiveVouch button goes to EnableVocher, which is separate from
            // the per-row activation built below.
            FindViewById(Resource.Id.BtnActiveVouch).Click += (b, c) =>
            {
                EnableVocher();
            };
            try
            {
                // The progress dialog opens on the calling thread. The worker thread closes it at
                // its end on the success, server-error and exception paths alike.
                ShowProgressDialog("در حال دریافت اطلاعات...");
                // The request and view building run off the UI thread. Only the final AddView
                // calls are posted back to it.
                new Thread(() =>
                {
                    try
                    {
                        var req = new WCFRestClient.WCFRequest();
                        req.Function = "GetVouchersWithCategory?T=" + SessionInfo.Token;
                        req.Method = WCFRestClient.Methods.GET;
                        rClient.Execute<DefaultResponse>(req);
                        var Result = rClient.Execute<VouchersCategoryResp>(req);
                        // A LogedOut response triggers one Relogin(false) and a single retry. If
                        // the retry also fails, its result is used as is.
                        if (Result.LogedOut)
                        {
                            Relogin(false);
                            // The function string is rebuilt here because the first one holds the
                            // token as it was before Relogin. Concatenating again reads the
                            // current SessionInfo.Token.
                            req.Function = "GetVouchersWithCategory?T=" + SessionInfo.Token;
                            Result = rClient.Execute<VouchersCategoryResp>(req);
                        }
                        if (Result.ok)
                        {
                            // One CategoryBuyItem block is built per category, in server order.
                            // Each block is fully populated before it is handed to the UI thread.
                            foreach (var vor in Result.Vouchers)
                            {
                                // The view is inflated with a null root, so its layout params are
                                // set explicitly. The 10-pixel bottom margin separates consecutive
                                // category blocks.
                                var VochCat = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.CategoryBuyItem, null);
                                var Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                                Parms.SetMargins(0, 0, 0, 10);
                                VochCat.LayoutParameters = Parms;
                                // CategoryList holds the voucher rows of this category.
                                // PromotionSpanClick shows or hides it when the category button is
                                // clicked.
                                var VochCatList = VochCat.FindViewById<LinearLayout>(Resource.Id.CategoryList);
                                ((Button)VochCat.FindViewById(Resource.Id.btnCategoryName)).Text = vor.Name;
                                VochCat.FindViewById(Resource.Id.btnCategoryName).Click += PromotionSpanClick;
                                // Since C# 5 the foreach variables are fresh on each pass, so each
                                // row's closures capture their own voch and vor rather than the
                                // last ones in the loop.
                                foreach (var voch in vor.Vouchers)
                                {
                                    var item = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.VoucherItem, null);
                                    item.FindViewById<TextView>(Resource.Id.VoucherTxt).Text = voch.Description;
                                    // Clicking a row works in two stages. Act stores Enable as the
                                    // pending action and shows a yes/no dialog, and Enable
                                    // performs the activation.
                                    Action Act = () =>
                                    {
                                        Action Enable = () =>
                                        {
                                            // Enable shows its own progress dialog and makes the
                                            // network call on a further thread, so the dialog
                                            // callback returns at once.
                                            ShowProgressDialog("در حال فعال سازی کد تخفیف...");
                                            try
                                            {
                                                new Thread(() =>
                                                {
                                                    try
                                                    {
                                                        var Req = new WCFRestClient.WCFRequest();
                                                        // The voucher code is sent as a path segment,
                                                        // followed by the token in the query string.
                                                        Req.Function = "EnableVouchers/" + voch.Code + "?T=" + SessionInfo.Token;
                                                        Req.Method = WCFRestClient.Methods.GET;
                                                        var res = rClient.Execute<DefaultResponse>(Req);
                                                        // Same single Relogin retry as the list request,
                                                        // with the function string rebuilt to carry the new
                                                        // token.
                                                        if (res.LogedOut)
                                                        {
                                                            Relogin(false);
                                                            Req.Function = "EnableVouchers/" + voch.Code + "?T=" + SessionInfo.Token;
                                                            res = rClient.Execute<DefaultResponse>(Req);
                                                        }
                                                        // Only LogedOut is checked, so the server's Message
                                                        // is shown in an OK dialog whether the activation
                                                        // succeeded or not.
                                                        ShowMessage(res.Message, "فعال سازی کد تخفیف", "تایید", "", "", MsgButtons.OK);
                                                    }
                                                    catch (Exception)
                                                    {
                                                        // Any exception from the request or parsing ends in
                                                        // a generic failure dialog instead of the server's
                                                        // message.
                                                        ShowMessage("در هنگام فعال سازی کد تخفیف مشکلی به وجود آمده است. لطفا مجددا تلاش نمایید.", "فعال سازی کد تخفیف", "تایید", "", "", MsgButtons.OK);
                                                    }
                                                    // This runs after either the message or the failure
                                                    // dialog, so the activation progress dialog is
                                                    // always closed.
                                                    HideProgressDialog();
                                                }).Start();
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        };
                                        // The handler is stored in LastBtn1 before ShowMessage
                                        // runs, so it is in place when the yes/no dialog is shown.
                                        LastBtn1 = (b, c) =>
                                         {
                                             Enable();
                                         };
                                        // The confirmation text contains the category name
                                        // vor.Name, not the voucher description shown on the row.
                                        ShowMessage("آیا مایل به فعال سازی کد تخفیف " + vor.Name + " هستید؟", "فعال سازی کد تخفیف", "خیر", "بله", "", MsgButtons.YesNo);
                                    };
                                    // The whole row is the click target; VoucherItem has no
                                    // separate activate button.
                                    item.Click += (b, c) =>
                                          {
                                              Act();
                                          };
                                    var itemParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                                    itemParams.SetMargins(0, 0, 0, 0);
                                    VochCatList.AddView(item, itemParams);
                                }
                                // Each category is posted separately, and posts to the UI thread
                                // run in order, so categories appear in server order. If the
                                // content view was replaced meanwhile, VouchersPlaceHolder1 is not
                                // found and the resulting exception is swallowed.
                                RunOnUiThread(() =>
                                {
                                    try
                                    {
                                        FindViewById<LinearLayout>(Resource.Id.VouchersPlaceHolder1).AddView(VochCat);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                });
                            }
                        }
                        else
                        {
                            // Result.ok false means the server refused the list, and its Message
                            // is shown with a single OK button.
                            ShowMessage(Result.Message, "دریافت کد های تخفیف", "تایید", "", "", MsgButtons.OK);
                        }
                    }
                    catch (Exception)
                    {
                        // The retry button reruns LoadVouchers. That call sets the content view
                        // again, so the page is rebuilt from scratch, not appended to.
                        LastBtn = (b, c) =>
                        {
                            LoadVouchers();
                        };
                        ShowMessage("ارتباط با سرور برقرار نشد. لطفا مجدد تلاش نمایید.", "دریافت کدهای تخفیف", "سعی مجدد", "", "", MsgButtons.Do);
                    }
                    HideProgressDialog();
                }).Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toggles the item list of a category block. The sender is the category button, which is
        /// expected to sit two levels below the CategoryBuyItem root.
        /// </summary>
        private void PromotionSpanClick(object sender, EventArgs e)
        {
            try
            {
                // Parent.Parent climbs from the button to the block root, where both CategoryList
                // and the CategoryExpend arrow are found. A different nesting makes the cast or
                // lookup fail, and the click is then ignored.
                var ba = (LinearLayout)((View)sender).Parent.Parent;
                var Data = (LinearLayout)ba.FindViewById(Resource.Id.CategoryList);
                // Gone expands the list and shows arrowup. Any other state, Visible or Invisible,
                // collapses to Gone with arrowdown.
                if (Data.Visibility == ViewStates.Gone)
                {
                    ba.FindViewById(Resource.Id.CategoryExpend).SetBackgroundResource(Resource.Drawable.arrowup);
                    Data.Visibility = ViewStates.Visible;
                }
                else
                {
                    ba.FindViewById(Resource.Id.CategoryExpend).SetBackgroundResource(Resource.Drawable.arrowdown);
                    Data.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toggles the info panel of a promotion row and fills txtInfoBuy from GetPromotionInfo the
        /// first time the panel is opened.
        /// </summary>
        private void PromotionItemClick(LinearLayout convertView,string id)
        {
            try
            {
                // An open panel is simply closed; no request is made on collapse.
                if (convertView.FindViewById<LinearLayout>(Resource.Id.InfoBuyList).Visibility == ViewStates.Visible)
                {
                    convertView.FindViewById<LinearLayout>(Resource.Id.InfoBuyList).Visibility = ViewStates.Gone;
                }
                else
                {
                    convertView.FindViewById<LinearLayout>(Resource.Id.InfoBuyList).Visibility = ViewStates.Visible;
                    // An empty txtInfoBuy is the "not loaded yet" marker, read on the UI thread
                    // before the worker starts. If the server returns empty info, the text stays
                    // empty and the next expansion fetches again.
                    var Loaded = convertView.FindViewById<TextView>(Resource.Id.txtInfoBuy).Text != "";
                    // The thread is started even when the text is loaded, but it then does
                    // nothing.
                    new Thread(() =>
                       {
                           if (Loaded == false)
                           {
                               try
                               {
                                   var req = new WCFRestClient.WCFRequest();
                                   req.Function = "GetPromotionInfo/" + id + "?T=" + SessionInfo.Token;
                                   req.Method = WCFRestClient.Methods.GET;
                                   var Result = rClient.Execute<PromotionInfoResponse>(req);
                                   // Same single Relogin retry as the list requests, rebuilding
                                   // the function string with the refreshed token.
                                   if (Result.LogedOut)
                                   {
                                       Relogin(false);
                                       req.Function = "GetPromotionInfo/" + id + "?T=" + SessionInfo.Token;
                                       Result = rClient.Execute<PromotionInfoResponse>(req);
                                   }
                                   RunOnUiThread(() =>
                                   {
                                       try
                                       {
                                           // Tags are stripped first, then entities are decoded,
                                           // then literal backslash-n pairs become newlines. For
                                           // example, "<b>A &amp; B</b>\n" becomes "A & B"
                                           // followed by a line break. Text that decodes into
                                           // angle brackets stays, because stripping has already
                                           // run.
                                           convertView.FindViewById<TextView>(Resource.Id.txtInfoBuy).Text = System.Net.WebUtility.HtmlDecode(new Regex("<[^>]+>").Replace(Result.Info, "")).Replace(@"\n", "\n");
                                       }
                                       catch (Exception)
                                       {
                                       }
                                   });
                               }
                               catch (Exception)
                               {
                               }
                           }
                       }).Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the content view with the buy page and fills PromotionBox with one expandable
        /// block per promotion category. Each package row shows its description and price, opens an
        /// info panel on click, and has a buy button.
        /// </summary>
        void ShowBuyingPage()
        {
            SetContentView(Resource.Layout.BuyPage);
            Menu();
            // Records 11 in SessionInfo.NavPage for the new page, as LoadVouchers records 9.
            SessionInfo.NavPage = 11;
            try
            {
                ShowProgressDialog("در حال دریافت اطلاعات ...");
                new Thread(() =>
                {
                    try
                    {
                        var req = new WCFRestClient.WCFRequest();
                        req.Function = "GetPromotionsCategory?T=" + SessionInfo.Token;
                        req.Method = WCFRestClient.Methods.GET;
                        var Result = rClient.Execute<PromotionWithCategoryResponse>(req);
                        // A LogedOut response gets one Relogin(false) and one retry with the token
                        // read again.
                        if (Result.LogedOut)
                        {
                            Relogin(false);
                            req.Function = "GetPromotionsCategory?T=" + SessionInfo.Token;
                            Result = rClient.Execute<PromotionWithCategoryResponse>(req);
                        }
                        if (Result.ok)
                        {
                            // Mirrors the voucher loop: build each category block on the worker
                            // thread, then post it to the UI thread.
                            foreach (var pres in Result.Promotions)
                            {
                                var ProCat = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.CategoryBuyItem, null);
                                var ProCatItems = ProCat.FindViewById<LinearLayout>(Resource.Id.CategoryList);
                                var Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                                Parms.SetMargins(0, 0, 0, 10);
                                ProCat.LayoutParameters = Parms;
                                ((Button)ProCat.FindViewById(Resource.Id.btnCategoryName)).Text = pres.Name;
                                // Category blocks here use the same CategoryBuyItem layout and the
                                // same PromotionSpanClick toggle as the voucher page.
                                ProCat.FindViewById(Resource.Id.btnCategoryName).Click += PromotionSpanClick;
                                // Each pass captures its own vor, so each row's click, buy and
                                // confirmation handlers use the PromID, Desc and Price of that
                                // row.
                                foreach (var vor in pres.Promotions)
                                {
                                    var item = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.BuyDataItem, null);
                                    item.FindViewById<TextView>(Resource.Id.TextBuy).Text = vor.Desc;
                                    // "{0:N}" adds group separators and two decimals, and a
                                    // trailing ".00" or "/00" (a slash used as the decimal
                                    // separator) is then removed. For example, 150000 becomes
                                    // "150,000.00" and then "150,000". A value such as 12.5 keeps
                                    // its decimals as "12.50".
                                    item.FindViewById<TextView>(Resource.Id.Price).Text = String.Format("{0:N}", vor.Price).Replace(".00", "").Replace("/00", "") + " ریال";
                                    // A row click opens or closes the info panel through
                                    // PromotionItemClick, which loads the text on first use.
                                    item.Click += (b, c) =>
                                      {
                                          PromotionItemClick(item, vor.PromID);
                                      };
                                    // The buy button has its own handler: store the purchase
                                    // action in LastBtn1, then ask for confirmation.
                                    item.FindViewById(Resource.Id.BuyItemBtn).Click += delegate
                                    {
                                        Action ButClick = () =>
                                        {
                                            try
                                            {
                                                // The payment address is a query string built from
                                                // the session's hash field, the user name and the
                                                // promotion ID, with a back_url parameter that is
                                                // already percent-encoded.
                                                var URL = "https://panel.example/app.php?" +
                                                    "ndpassword=" + SessionInfo.CurrentUser.ndpasswordHash +
                                                    "&action=promotion&" +
                                                    "username=" + (SessionInfo.UserName) + "&" +
                                                    "value=" + vor.PromID + "&" +
                                                    "back_url=myhiweb%3A%2F%2Fpanel%3Faction%3Dpayment%26message%3Dmessage_value";
                                                // ACTION_VIEW hands the address to whatever app
                                                // handles it. An exception, for example when no
                                                // handler exists, is swallowed.
                                                var I = new Intent(Intent.ActionView);
                                                I.SetData(Android.Net.Uri.Parse(URL));
                                                this.StartActivity(I);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        };
                                        // Stored before ShowMessage, so the yes/no dialog finds
                                        // the purchase action already set.
                                        LastBtn1 = (s, r) =>
                                        {
                                            ButClick();
                                        };
                                        // The question repeats the description and the price,
                                        // formatted exactly as on the row.
                                        ShowMessage("آیا مایل به خرید " + vor.Desc + " به قیمت " +
                                            String.Format("{0:N}", vor.Price).Replace(".00", "").Replace("/00", "") +
                                            " ریال هستید؟", "خرید بسته", "خیر", "بله", "", MsgButtons.YesNo);
                                    };

                                    // Rows fill the category width with no margins. Spacing
                                    // between categories comes from the block margin set above.
                                    var itemParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                                    itemParams.SetMargins(0, 0, 0, 0);
                                    ProCatItems.AddView(item, itemParams);
                                }
                                // Posted per category. A missing PromotionBox, after the page has
                                // changed, is swallowed inside the posted action.
                                RunOnUiThread(() =>
                                {
                                    try
                                    {
                                        FindViewById<LinearLayout>(Resource.Id.PromotionBox).AddView(ProCat);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                });
                            }
                        }
                        else
                        {
                            // Result.ok false shows the server's Message with an OK button.
                            ShowMessage(Result.Message, "دریافت بسته های ویژه", "تایید", "", "", MsgButtons.OK);
                        }
                    }
                    catch (Exception)
                    {
                        // The retry button reruns ShowBuyingPage, which resets the content view
                        // and rebuilds the list.
                        LastBtn = (b, c) =>
                        {
                            ShowBuyingPage();
                        };
                        ShowMessage("ارتباط با سرور برقرار نشد. لطفا مجدد تلاش نمایید.", "خرید", "سعی مجدد", "", "", MsgButtons.Do);
                    }
                    // Closes the progress dialog on the success, server-error and exception paths
                    // alike.
                    HideProgressDialog();
                }).Start();
            }
            catch (Exception)
            {
            }
        }

        void ChangeUser()
        {
        }
        
        /// <summary>
        /// Fetches the open polls and shows them as a PollBox overlay inside MapDisplay, with one
        /// row per question. It collects the answers in AllPolls and posts them to AnswerPolls when
        /// all are filled.
        /// </summary>
        void Polling()
        {
            try
            {
                // The menu is hidden first, so the overlay is not covered by it.
                HideMenu();
                ShowProgressDialog("در حال دریافت اطلاعات...");
                new Thread(() =>
                {
                    try
                    {
                        var req = new WCFRestClient.WCFRequest();
                        // GetPolls uses the same token query and single Relogin retry as the other
                        // list requests.
                        req.Function = "GetPolls?T=" + SessionInfo.Token;
                        req.Method = WCFRestClient.Methods.GET;
                        var Result = rClient.Execute<PollResponse>(req);
                        if (Result.LogedOut)
                        {
                            Relogin(false);
                            req.Function = "GetPolls?T=" + SessionInfo.Token;
                            Result = rClient.Execute<PollResponse>(req);
                        }
                        // This response signals success through Result instead of ok.
                        if (Result.Result)
                        {
                            // AllPolls is shared by the question handlers, which write into its
                            // answer items, and by the send handler, which reads them.
                            var AllPolls = new List<PollItem>();
                            // Inflated with a null root on the worker thread. Attaching to
                            // MapDisplay happens in the posted action below.
                            var PollLayout = (TableLayout)LayoutInflater.Inflate(Resource.Layout.PollBox, null);
                            RunOnUiThread(() =>
                                  {
                                      try
                                      {
                                       PollLayout.Visibility = ViewStates.Visible;
                                       // The content box is cleared before attaching, and question
                                       // rows are added to it by later posts.
                                       PollLayout.FindViewById<LinearLayout>(Resource.Id.PollBoxContent).RemoveAllViews();
                                       FindViewById<FrameLayout>(Resource.Id.MapDisplay).AddView(PollLayout);
                                      }
                                      catch (Exception)
                                      {
                                      }
                                  });
                            // Closing removes the overlay from MapDisplay and disposes it, which
                            // discards any answers given so far.
                            PollLayout.FindViewById(Resource.Id.BtnClosePoll).Click += (b, c) =>
                            {
                                try
                                {
                                    FindViewById<FrameLayout>(Resource.Id.MapDisplay).RemoveView(PollLayout);
                                    PollLayout.Dispose();
                                }
                                catch (Exception)
                                {
                                }
                            };
                            // Sending first checks that every question has an answer, then
                            // converts the answers and posts them.
                            PollLayout.FindViewById(Resource.Id.BtnSendPoll).Click += delegate
                              {
                                  try
                                  {
                                      // Starts true, and any answer item with Answerd false turns
                                      // it off, so one unanswered question blocks the whole send.
                                      var PollComplete = true;
                                      var answers1 = new List<PollAnswer>();
                                      foreach (var pol in AllPolls)
                                      {
                                          foreach (var answer in pol.Answers)
                                          {
                                              if (answer.Answerd)
                                              {
                                                  var ans = new PollAnswer();
                                                  ans.PollId = pol.Pollid;
                                                  ans.Description = answer.Description;
                                                  // Text questions never set Stars, so their Stars
                                                  // stays 0 and isStar becomes false. Star questions
                                                  // carry 1 to 5.
                                                  ans.isStar = answer.Stars != 0;
                                                  ans.Stars = answer.Stars;
                                                  ans.QuestionUniqId = answer.QuestionId;
                                                  ans.Answer = answer.Answer;
                                                  answers1.Add(ans);
                                              }
                                              else
                                                  PollComplete = false;
                                          }
                                      }
                                      // Only a complete set is sent; otherwise the user is asked
                                      // to fill everything in.
                                      if (PollComplete)
                                      {
                                          ShowProgressDialog("در حال ثبت نظرسنجی");
                                          // The POST runs on a new thread, because the click
                                          // handler runs on the UI thread.
                                          new Thread(() =>
                                          {
                                              try
                                              {
                                                  var Req = new WCFRestClient.WCFRequest();
                                                  Req.Function = "AnswerPolls?T=" + SessionInfo.Token;
                                                  Req.Method = WCFRestClient.Methods.POST;
                                                  Req.bodyType = WCFRestClient.BodyType.JSON;
                                                  // The collected answers are sent as one JSON array
                                                  // in the POST body.
                                                  Req.PostData = answers1.ToArray();
                                                  var Resp = rClient.Execute<PollAnswerResponse>(Req);
                                                  // The server's Message is shown without checking for
                                                  // success, and the overlay is then removed on the UI
                                                  // thread.
                                                  HideProgressDialog();
                                                  ShowMessage(Resp.Message, "نظرسنجی", "تایید", "", "", MsgButtons.OK);
                                                  RunOnUiThread(() =>
                                                  {
                                                      try
                                                      {
                                                          FindViewById<FrameLayout>(Resource.Id.MapDisplay).RemoveView(PollLayout);
                                                          PollLayout.Dispose();
                                                      }
                                                      catch (Exception)
                                                      {
                                                      }
                                                  });
                                              }
                                              catch (Exception)
                                              {
                                                  // On a network or parse failure the overlay stays
                                                  // open, so the answers can be sent again.
                                                  HideProgressDialog();
                                                  ShowMessage("ارتباط با سرور برقرار نشد. لطفا مجدد تلاش نمایید.", "نظرسنجی", "تایید", "", "", MsgButtons.OK);
                                              }
                                          }).Start();
                                      }
                                      else
                                      {
                                          // Shown when at least one answer item is still
                                          // unanswered.
                                          ShowMessage("لطفا تمامی موارد را پر نمایید.", "نظرسنجی", "تایید", "", "", MsgButtons.OK);
                                      }
                                  }
                                  catch (Exception)
                                  {
                                  }
                              };
                            var PollBox = PollLayout.FindViewById<LinearLayout>(Resource.Id.PollBoxContent);
                            // Each poll becomes a PollItem with one PollAnswerItem per question.
                            // The item is added before any view is wired, so the send loop sees
                            // every question, including those never touched.
                            foreach (var res in (Result.Polls))
                            {
                                var pl = new PollItem();
                                pl.Pollid = res.PollId;
                                AllPolls.Add(pl);
                                foreach (var item in res.Questions)
                                {
                                    var Answer = new PollAnswerItem();
                                    Answer.QuestionId = item.QuestionUniqId;
                                    pl.Answers.Add(Answer);
                                    var listitem = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.ListPollItem, null);
                                    listitem.FindViewById<TextView>(Resource.Id.PollQuestion).Text = item.Question;
                                    // Star questions show the star row and a description box. Text
                                    // questions use the same EditText as the answer itself.
                                    if (item.isStar)
                                    {
                                        RunOnUiThread(() =>
                                        {
                                            try
                                            {
                                                listitem.FindViewById(Resource.Id.PollStars).Visibility = ViewStates.Visible;
                                                // For star questions the typed text goes to
                                                // Description, while Stars carries the answer.
                                                listitem.FindViewById<EditText>(Resource.Id.StarAnswerDesc).TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
                                                {
                                                    Answer.Description = listitem.FindViewById<EditText>(Resource.Id.StarAnswerDesc).Text;
                                                };
                                                // Clicking star n sets stars 1 to n to starline and
                                                // the rest to starsoft, marks the answer, and stores
                                                // Stars = n. For example, IMG_3 lights stars 1 to 3
                                                // and stores 3.
                                                listitem.FindViewById(Resource.Id.IMG_1).Click += (b, c) =>
                                                {
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_1)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_2)).SetImageResource(Resource.Drawable.starsoft);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_3)).SetImageResource(Resource.Drawable.starsoft);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_4)).SetImageResource(Resource.Drawable.starsoft);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_5)).SetImageResource(Resource.Drawable.starsoft);
                                                    // A rating counts as an answer on its own; the
                                                    // description is never required for completeness.
                                                    Answer.Answerd = true;
                                                    Answer.Stars = 1;
                                                    listitem.FindViewById(Resource.Id.StarAnswerDesc).Visibility = ViewStates.Visible;
                                                };
                                                listitem.FindViewById(Resource.Id.IMG_2).Click += (b, c) =>
                                                {
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_1)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_2)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_3)).SetImageResource(Resource.Drawable.starsoft);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_4)).SetImageResource(Resource.Drawable.starsoft);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_5)).SetImageResource(Resource.Drawable.starsoft);
                                                    // For ratings 1 to 3 the description box is shown,
                                                    // as for star 1.
                                                    listitem.FindViewById(Resource.Id.StarAnswerDesc).Visibility = ViewStates.Visible;
                                                    Answer.Answerd = true;
                                                    Answer.Stars = 2;
                                                };
                                                listitem.FindViewById(Resource.Id.IMG_3).Click += (b, c) =>
                                                {
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_1)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_2)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_3)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_4)).SetImageResource(Resource.Drawable.starsoft);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_5)).SetImageResource(Resource.Drawable.starsoft);
                                                    listitem.FindViewById(Resource.Id.StarAnswerDesc).Visibility = ViewStates.Visible;
                                                    Answer.Answerd = true;
                                                    Answer.Stars = 3;
                                                };
                                                listitem.FindViewById(Resource.Id.IMG_4).Click += (b, c) =>
                                                {
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_1)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_2)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_3)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_4)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_5)).SetImageResource(Resource.Drawable.starsoft);
                                                    // Ratings 4 and 5 hide the description box. Text
                                                    // typed earlier stays in Description, because only
                                                    // the visibility changes.
                                                    listitem.FindViewById(Resource.Id.StarAnswerDesc).Visibility = ViewStates.Gone;
                                                    Answer.Answerd = true;
                                                    Answer.Stars = 4;
                                                };
                                                listitem.FindViewById(Resource.Id.IMG_5).Click += (b, c) =>
                                                {
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_1)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_2)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_3)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_4)).SetImageResource(Resource.Drawable.starline);
                                                    ((ImageView)listitem.FindViewById(Resource.Id.IMG_5)).SetImageResource(Resource.Drawable.starline);
                                                    listitem.FindViewById(Resource.Id.StarAnswerDesc).Visibility = ViewStates.Gone;
                                                    Answer.Answerd = true;
                                                    Answer.Stars = 5;
                                                };
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        });
                                    }
                                    else
                                    {
                                        // Text questions show the EditText straight away and use
                                        // it as the answer field.
                                        RunOnUiThread(() =>
                                        {
                                            try
                                            {
                                                listitem.FindViewById(Resource.Id.StarAnswerDesc).Visibility = ViewStates.Visible;
                                                listitem.FindViewById<EditText>(Resource.Id.StarAnswerDesc).TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
                                                {
                                                    Answer.Answer = listitem.FindViewById<EditText>(Resource.Id.StarAnswerDesc).Text;
                                                    // Clearing the text marks the question as unanswered
                                                    // again, so an emptied field blocks sending.
                                                    Answer.Answerd = Answer.Answer != "";
                                                };
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        });
                                    }

                                    // Posted after the overlay's own attach action, so PollBox is
                                    // already in place. The margins are applied after AddView
                                    // through LayoutParameters.
                                    RunOnUiThread(() =>
                                     {
                                         try
                                         {
                                             PollBox.AddView(listitem);
                                             var itemParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                                             itemParams.SetMargins(5, 5, 5, 10);
                                             listitem.LayoutParameters = itemParams;
                                         }
                                         catch (Exception)
                                         {
                                         }
                                     });
                                }
                            }
                            // Called once all UI posts are queued, not once they have run.
                            HideProgressDialog();
                        }
                        else
                        {
                            // If the single retry still reports LogedOut, the login page is opened
                            // before the message is shown.
                            if (Result.LogedOut)
                                GotoLoginPage();
                            ShowMessage(Result.Message, "نظرسنجی", "تایید", "", "", MsgButtons.OK);
                        }
                    }
                    catch (Exception)
                    {
                        // On an exception the progress dialog is closed without showing any
                        // message.
                        HideProgressDialog();
                    }
                }).Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the ChargeBox indicator, reloads the user info with LoadInfo(false) on a
        /// background thread, updates the account status on the UI thread, and hides the indicator
        /// again.
        /// </summary>
        void RefreshUserInfo(object sender,EventArgs e)
        {
            try
            {
                new Thread(() =>
                {
                    try
                    {
                        // The indicator is posted before LoadInfo starts, so it appears while the
                        // reload runs.
                        RunOnUiThread(() =>
                        {
                            try
                            {
                                FindViewById(Resource.Id.ChargeBox).Visibility = ViewStates.Visible;
                            }
                            catch (Exception)
                            {
                            }
                        });
                        // LoadInfo has its own try, so a failure there still lets the status
                        // update and the hiding of the indicator run.
                        try
                        {
                            LoadInfo(false);
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            // ShowAccountStatus is posted to the UI thread after LoadInfo returns,
                            // so it sees the reloaded data.
                            RunOnUiThread(() =>
                            {
                                try
                                {
                                    ShowAccountStatus();
                                }
                                catch (Exception)
                                {
                                }
                            });
                        }
                        catch (Exception)
                        {
                        }
                        // Hides the indicator once the status update has been queued.
                        RunOnUiThread(() =>
                              {
                                  try
                                  {
                                      FindViewById(Resource.Id.ChargeBox).Visibility = ViewStates.Gone;
                                  }
                                  catch (Exception)
                                  {
                                  }
                              });
                    }
                    catch (Exception)
                    {
                        // The outer catch also hides ChargeBox, so the indicator is not left
                        // showing after an unexpected exception.
                        try
                        {
                            RunOnUiThread(() =>
                            {
                                try
                                {
                                    FindViewById(Resource.Id.ChargeBox).Visibility = ViewStates.Gone;
                                }
                                catch (Exception)
                                {
                                }
                            });
                        }
                        catch (Exception)
                        {
                        }
                    }
                }).Start();
            }
            catch (Exception)
            {
            }
        }
    }
}
