/*
 * Holds the pager's pages as they are added at runtime and pairs each page with its title at the
 * same position.
 */
using System.Collections.Generic;
using Android.Support.V4.App;

namespace LanreRix.Droid
{
    /// <summary>
    /// The pages of MainActivity's ViewPager: one fragment per tab, titled as added.
    /// </summary>
    public class Adapter : FragmentPagerAdapter
    {
        /// <summary>
        /// Index i in both lists belongs to the same page, so AddFragment must add to both lists
        /// together to keep them aligned.
        /// </summary>
        private readonly List<Fragment> fragments = new List<Fragment>();
        private readonly List<string> titles = new List<string>();

        public Adapter(FragmentManager fragmentManager) : base(fragmentManager)
        {
        }

        public override int Count
        {
            get { return fragments.Count; }
        }

        public void AddFragment(Fragment fragment, string title)
        {
            fragments.Add(fragment);
            titles.Add(title);
        }

        public override Fragment GetItem(int position)
        {
            // The position is used directly as a list index, so a position at or past Count throws
            // ArgumentOutOfRangeException.
            return fragments[position];
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(titles[position]);
        }
    }
}
