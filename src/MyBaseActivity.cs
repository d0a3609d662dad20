/*
 * Abstract activity base that holds protected references to a screen's layout pieces and a list of
 * MyBaseEntity items, and exposes some of them through read-only properties. Nothing here assigns
 * the view fields, so they stay null until a subclass sets them.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using System.Collections.Generic;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Widget;

namespace AndroidNotification
{
    [Activity(Label = "MyBaseActivity")]
    public abstract class MyBaseActivity : AppCompatActivity
    {
        protected string _rootViewName = string.Empty;
        /// <summary>
        /// Created with the instance, so subclasses can add items without a null check unless they
        /// replace the list.
        /// </summary>
        protected List<MyBaseEntity> _listItems = new List<MyBaseEntity>();

        protected ScrollView _scrollViewGroup;
        protected AppBarLayout _appBarLayout;
        protected Android.Support.V7.Widget.Toolbar _toolbar;
        /// <summary>
        /// Stays 0 until a subclass assigns it.
        /// </summary>
        protected int _rootViewResourceId;
        protected View _rootView;

        protected View _contentView;
        protected LinearLayout _linearLayoutGroup;

        public string RootViewName
        {
            get
            {
                return _rootViewName;
            }
        }

        public int RootViewResourceId
        {
            get
            {
                return _rootViewResourceId;
            }
        }

        public View RootView
        {
            get
            {
                return _rootView;
            }
        }

        public View ContentView
        {
            get
            {
                return _contentView;
            }
        }

        /// <summary>
        /// Forwards to the base activity only. Subclasses that override it must still call it.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// The body is empty and the base is not called, so pressing back neither finishes nor
        /// navigates away from the activity.
        /// </summary>
        public override void OnBackPressed()
        {
        }
    }
}
