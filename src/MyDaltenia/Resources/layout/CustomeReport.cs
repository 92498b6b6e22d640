/*
 * Fragment that shows the CustomeReport layout. OnCreateView tries inflating twice and returns
 * null if both attempts fail, which leaves the fragment with no view.
 */
using System;
using Android.OS;
using Android.Views;
using V4Fragment = Android.Support.V4.App.Fragment;

namespace MyDaltenia.Resources.layout
{
	public class CustomeReport : V4Fragment
	{

		public override void OnCreate(Bundle savedInstanceState)
		{
			try
			{
				base.OnCreate(savedInstanceState);
			}
			catch (Exception ex)
			{
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			try
			{
				// attachToRoot is false because the fragment manager adds the returned view to the
				// container itself.
				return inflater.Inflate(Resource.Layout.CustomeReport, container, false);
			}
			catch (Exception ex)
			{
				try
				{
					return inflater.Inflate(Resource.Layout.CustomeReport, container, false);
				}
				catch (Exception exx)
				{

				}
			}

			return null;

		}


	}
}
