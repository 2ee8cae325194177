/*
 * Shows security checkpoint waiting times for three terminals, from a JSON list passed to the
 * constructor along with the shared FlightsViewModel. The constructor deserialises the list once.
 * OnCreateView then highlights the row for the flight's own terminal, turns each checkpoint's
 * status and wait time into translated text, and picks a coloured alert icon for each row. The
 * list is read by position: the first entry fills the Terminal 1 row, the second the Terminal 2
 * row and the third the tourist-terminal row.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using CalneTix.Core.AirportHub;
using CalneTix.Core.ViewModels;
using System.Collections.Generic;

namespace LanreRix.Droid.Fragments.Details
{
    public class SecurityCheckPointsList_Fragment : Android.App.Fragment
    {
        FlightsViewModel viewModel;
        /// <summary>
        /// Filled once in the constructor and read by OnCreateView each time the view is built.
        /// </summary>
        List<AirportHubResponseSecurityCheckPoint> checkPointsInfo;
        /// <summary>
        /// blockData must be a JSON array of checkpoint objects. A malformed string makes
        /// JsonConvert throw here, when the fragment is constructed rather than when it is shown.
        /// </summary>
        public SecurityCheckPointsList_Fragment(FlightsViewModel _viewModel, string blockData)
        {
            viewModel = _viewModel;
            checkPointsInfo = JsonConvert.DeserializeObject<List<AirportHubResponseSecurityCheckPoint>>(blockData);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View _view = inflater.Inflate(Resource.Layout.Details_SecurityCheckPointsList, null, false);
            var textViewHeadline = _view.FindViewById<TextView>(Resource.Id.textViewFlightName);
            var textViewTerminal1 = _view.FindViewById<TextView>(Resource.Id.textViewTerminal1);
            var textViewTerminal1Security = _view.FindViewById<TextView>(Resource.Id.textViewTerminal1Security);
            var imageViewTerminal1QuickLane = _view.FindViewById<ImageView>(Resource.Id.textViewTerminal1QuickLane);
            var textViewTerminal2 = _view.FindViewById<TextView>(Resource.Id.textViewTerminal2);
            var textViewTerminal2Security = _view.FindViewById<TextView>(Resource.Id.textViewTerminal2Security);
            var imageViewTerminal2QuickLane = _view.FindViewById<ImageView>(Resource.Id.textViewTerminal2QuickLane);
            var textViewTerminalTourist = _view.FindViewById<TextView>(Resource.Id.textViewTerminalTourist);
            var textViewTerminalTouristSecurity = _view.FindViewById<TextView>(Resource.Id.textViewTerminalTouristSecurity);
            var imageViewTerminalTouristQuickLane = _view.FindViewById<ImageView>(Resource.Id.textViewTerminalTouristQuickLane);
            var textViewNoLimitWarranty = _view.FindViewById<TextView>(Resource.Id.textViewNoLimitWarranty);
            textViewHeadline.Text = viewModel.Translations["SecurityCheckPoints_Headline"];
            textViewNoLimitWarranty.Text = viewModel.Translations["NoLimit_Warranty"];
            // The flight's terminal row gets orange text on a mainBlue background, and the other
            // two rows get mainBlue text. "T3" selects the tourist-terminal row. Any other code,
            // null included, leaves all three rows as the layout styles them.
            switch (viewModel.FlightDetails.Flight.Terminal)
            {
                case "T1":
                    textViewTerminal1.SetTextColor(base.Resources.GetColorStateList(Resource.Color.Orange));
                    textViewTerminal1.SetBackgroundResource(Resource.Color.mainBlue);
                    textViewTerminal2.SetTextColor(base.Resources.GetColorStateList(Resource.Color.mainBlue));
                    textViewTerminalTourist.SetTextColor(base.Resources.GetColorStateList(Resource.Color.mainBlue));
                    break;
                case "T2":
                    textViewTerminal2.SetTextColor(base.Resources.GetColorStateList(Resource.Color.Orange));
                    textViewTerminal2.SetBackgroundResource(Resource.Color.mainBlue);
                    textViewTerminal1.SetTextColor(base.Resources.GetColorStateList(Resource.Color.mainBlue));
                    textViewTerminalTourist.SetTextColor(base.Resources.GetColorStateList(Resource.Color.mainBlue));
                    break;
                case "T3":
                    textViewTerminalTourist.SetTextColor(base.Resources.GetColorStateList(Resource.Color.Orange));
                    textViewTerminalTourist.SetBackgroundResource(Resource.Color.mainBlue);
                    textViewTerminal1.SetTextColor(base.Resources.GetColorStateList(Resource.Color.mainBlue));
                    textViewTerminal2.SetTextColor(base.Resources.GetColorStateList(Resource.Color.mainBlue));
                    break;
                default:
                    break;
            }
            // Fixed indices mean a list with fewer than three entries throws
            // ArgumentOutOfRangeException. Entries past the third are ignored.
            AirportHubResponseSecurityCheckPoint t1CheckPoint = checkPointsInfo[0];
            AirportHubResponseSecurityCheckPoint t2CheckPoint = checkPointsInfo[1];
            AirportHubResponseSecurityCheckPoint t3CheckPoint = checkPointsInfo[2];

            // TryParse replaces these starting values and writes 0 when parsing fails.
            int waitTimeTerminal1Security = 0;
            int waitTimeTerminal2Security = 0;
            int waitTimeTerminalTouristSecurity = 0;

            // Status is checked before wait time, so an inoperative or closed checkpoint shows
            // that state whatever its wait time. The string comparison is exact and
            // case-sensitive.
            if (t1CheckPoint.Status == "inoperative")
            {
                textViewTerminal1Security.Text = viewModel.Translations["SecurityCheckPoints_Inoperative"];
            }
            else if (t1CheckPoint.Status == "closed")
            {
                textViewTerminal1Security.Text = viewModel.Translations["SecurityCheckPoints_Closed"];
            }
            else if (int.TryParse(t1CheckPoint.WaitTime.ToString(),out waitTimeTerminal1Security)==true)
            {
                // 0 gives the no-waiting text, 1 the singular minute label, and anything larger
                // the count with the plural label; for example, 12 becomes "12" followed by the
                // plural word. A negative value passes none of the three tests and leaves the
                // layout's own text in place.
                if (waitTimeTerminal1Security == 0)
                {
                    textViewTerminal1Security.Text = viewModel.Translations["SecurityCheckPoints_NoWaitingTime"];
                }
                if (waitTimeTerminal1Security == 1)
                {
                    textViewTerminal1Security.Text = string.Format("1 {0}", viewModel.Translations["SecurityCheckPoints_Minute"]);
                }

                if (waitTimeTerminal1Security > 1)
                {
                    textViewTerminal1Security.Text = string.Format("{0} {1}", waitTimeTerminal1Security, viewModel.Translations["SecurityCheckPoints_Minutes"]);
                }
            }
            else
            {
                // A wait time that cannot be parsed is shown as closed.
                textViewTerminal1Security.Text = viewModel.Translations["SecurityCheckPoints_Closed"];
            }
            // The Terminal 2 row follows the same rules as Terminal 1, using the second list
            // entry.
            if (t2CheckPoint.Status == "inoperative")
            {
                textViewTerminal2Security.Text = viewModel.Translations["SecurityCheckPoints_Inoperative"];
            }
            else if (t2CheckPoint.Status == "closed")
            {
                textViewTerminal2Security.Text = viewModel.Translations["SecurityCheckPoints_Closed"];
            }
            else if (int.TryParse(t2CheckPoint.WaitTime.ToString(), out waitTimeTerminal2Security) == true)
            {
                if (waitTimeTerminal2Security == 0)
                {
                    textViewTerminal2Security.Text = viewModel.Translations["SecurityCheckPoints_NoWaitingTime"];
                }
                if (waitTimeTerminal2Security == 1)
                {
                    textViewTerminal2Security.Text = string.Format("1 {0}", viewModel.Translations["SecurityCheckPoints_Minute"]);
                }

                if (waitTimeTerminal2Security > 1)
                {
                    textViewTerminal2Security.Text = string.Format("{0} {1}", waitTimeTerminal2Security, viewModel.Translations["SecurityCheckPoints_Minutes"]);
                }
            }
            else
            {
                textViewTerminal2Security.Text = viewModel.Translations["SecurityCheckPoints_Closed"];
            }
            // The tourist-terminal row follows the same rules, using the third list entry.
            if (t3CheckPoint.Status == "inoperative")
            {
                textViewTerminalTouristSecurity.Text = viewModel.Translations["SecurityCheckPoints_Inoperative"];
            }
            else if (t3CheckPoint.Status == "closed")
            {
                textViewTerminalTouristSecurity.Text = viewModel.Translations["SecurityCheckPoints_Closed"];
            }
            else if (int.TryParse(t3CheckPoint.WaitTime.ToString(), out waitTimeTerminalTouristSecurity) == true)
            {
                if (waitTimeTerminalTouristSecurity == 0)
                {
                    textViewTerminalTouristSecurity.Text = viewModel.Translations["SecurityCheckPoints_NoWaitingTime"];
                }
                if (waitTimeTerminalTouristSecurity == 1)
                {
                    textViewTerminalTouristSecurity.Text = string.Format("1 {0}", viewModel.Translations["SecurityCheckPoints_Minute"]);
                }

                if (waitTimeTerminalTouristSecurity > 1)
                {
                    textViewTerminalTouristSecurity.Text = string.Format("{0} {1}", waitTimeTerminalTouristSecurity, viewModel.Translations["SecurityCheckPoints_Minutes"]);
                }
            }
            else
            {
                textViewTerminalTouristSecurity.Text = viewModel.Translations["SecurityCheckPoints_Closed"];
            }

            // Icons map closed to orange, inoperative to grey and anything else to light blue. The
            // Terminal 1 icon is chosen from Status, like its text.
            switch (t1CheckPoint.Status)
            {
                case "closed":
                    imageViewTerminal1QuickLane.SetImageResource(Resource.Drawable.alert_orange);
                    break;
                case "inoperative":
                    imageViewTerminal1QuickLane.SetImageResource(Resource.Drawable.alert_grey);
                    break;
                default:
                    imageViewTerminal1QuickLane.SetImageResource(Resource.Drawable.alert_light_blue);
                    break;

            }
            // The Terminal 2 icon applies the same mapping to the Indicator field, while its text
            // above comes from Status.
            switch (t2CheckPoint.Indicator)
            {
                case "closed":
                    imageViewTerminal2QuickLane.SetImageResource(Resource.Drawable.alert_orange);
                    break;
                case "inoperative":
                    imageViewTerminal2QuickLane.SetImageResource(Resource.Drawable.alert_grey);
                    break;
                default:
                    imageViewTerminal2QuickLane.SetImageResource(Resource.Drawable.alert_light_blue);
                    break;

            }
            // The tourist-terminal icon likewise applies the mapping to Indicator.
            switch (t3CheckPoint.Indicator)
            {
                case "closed":
                    imageViewTerminalTouristQuickLane.SetImageResource(Resource.Drawable.alert_orange);
                    break;
                case "inoperative":
                    imageViewTerminalTouristQuickLane.SetImageResource(Resource.Drawable.alert_grey);
                    break;
                default:
                    imageViewTerminalTouristQuickLane.SetImageResource(Resource.Drawable.alert_light_blue);
                    break;

            }

            return _view;
        }

    }
}
