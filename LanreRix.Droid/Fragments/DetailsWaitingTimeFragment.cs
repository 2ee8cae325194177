/*
 * A framework Fragment with no view or state of its own; OnCreate only defers to the base class.
 */
using Android.App;
using Android.OS;

namespace LanreRix.Droid.Fragments
{
    public class DetailsWaitingTimeFragment : Fragment
    {
        public DetailsWaitingTimeFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
