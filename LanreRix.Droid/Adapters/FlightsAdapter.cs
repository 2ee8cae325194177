/*
 * Supplies a ListView with two kinds of rows: date separator rows and flight rows. The adapter
 * keeps the caller's list of items plus a copy of it. Count, GetItemId, IsEnabled and GetView all
 * read the copy. Each mutating method changes the source list, rebuilds the copy through
 * UpdateGroupedData, then calls NotifyDataSetChanged so the list redraws. GetView picks a layout
 * from each item's RowType and reuses a recycled view only when it holds a view that belongs to
 * that layout.
 */
using System;
using System.Collections.Generic;
using CalneTix.Core;
using CalneTix.Core.Enumeration;
using CalneTix.Core.Models;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Views;
using LanreRix.Droid.Converters;

namespace LanreRix.Droid
{
    public class FlightsAdapter : BaseAdapter
    {
        /// <summary>
        /// Holds the caller's list reference, not a copy, so AddFlight, AddFlights and UpdateFlight
        /// also change the list the caller passed in.
        /// </summary>
        private List<ListItem> _flightListItemsList;
        /// <summary>
        /// Every display member reads this list; it keeps the same order as the source list and is
        /// refilled whenever the source changes.
        /// </summary>
        private List<ListItem> groupedFlightList;

        private Activity _activity { set; get; }

        private string _currentLanguage { set; get; }


        private string _listIdentifier;
        public string ListIdentifier { get; set; }
        /// <summary>
        /// Items are copied into groupedFlightList one by one, which copies the item references;
        /// the ListItem objects themselves are shared.
        /// </summary>
        public FlightsAdapter(Activity activity, List<ListItem> flightListItemsList, string listIdentifier, string currentLanguage)
        {
            _activity = activity;
            _flightListItemsList = flightListItemsList;
            _currentLanguage = currentLanguage;
            ListIdentifier = listIdentifier;
            groupedFlightList = new List<ListItem>();

            foreach (var item in flightListItemsList)
            {
                groupedFlightList.Add(item);
            }
        }

        /// <summary>
        /// Separator rows also return their item's FlightId here, because the id comes straight
        /// from the item at that position whatever its row type.
        /// </summary>
        public override long GetItemId(int position)
        {
            return groupedFlightList[position].FlightId;
        }

        public void AddFlight(ListItem newFlight)
        {
            _flightListItemsList.Add(newFlight);
            UpdateGroupedData(_flightListItemsList);
            NotifyDataSetChanged();
        }

        public void AddFlights(List<ListItem> newFlights)
        {
            _flightListItemsList.AddRange(newFlights);
            UpdateGroupedData(_flightListItemsList);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Position indexes the source list, which has the same order as the displayed list; a
        /// position outside the list throws ArgumentOutOfRangeException before anything is redrawn.
        /// </summary>
        public void UpdateFlight(ListItem currentFlightListItem, int position)
        {
            _flightListItemsList[position] = currentFlightListItem;
            UpdateGroupedData(_flightListItemsList);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Replaces the source reference, so later AddFlight or AddFlights calls append to this new
        /// list rather than the old one.
        /// </summary>
        public void ReloadFlights(List<ListItem> flightListItemsList)
        {
            _flightListItemsList = flightListItemsList;
            UpdateGroupedData(flightListItemsList);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Clearing first keeps rows from doubling: with 3 items, AddFlight leaves 4 rows, not 7.
        /// </summary>
        private void UpdateGroupedData(List<ListItem> flightListItemsList)
        {
            groupedFlightList.Clear();

            foreach (var item in flightListItemsList)
            {
                groupedFlightList.Add(item);
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            View view;
            var listView = ((ListView)parent);
            var _adapter = (FlightsAdapter)listView.Adapter;
            // RowType decides the layout: the Separator value gets the separator layout, and any
            // other value gets the flight layout.
            int rowType = groupedFlightList[position].RowType;

            switch (rowType)
            {

                case (int)FlightListAdapterDataType.Separator:

                    if (convertView == null)
                    {
                        view = _activity.LayoutInflater.Inflate(Resource.Layout.FlightListItemSeparator, parent, false);
                    }
                    else
                    {
                        // A recycled view may come from the flight layout; only a view that
                        // contains the date TextView is reused, and otherwise a fresh separator
                        // row is inflated.
                        var checkSeparator = convertView.FindViewById<TextView>(Resource.Id.textview_datetime_value);
                        if (checkSeparator == null)
                        {
                            view = _activity.LayoutInflater.Inflate(Resource.Layout.FlightListItemSeparator, parent, false);
                        }
                        else
                        {
                            view = convertView;
                        }
                    }

                    var datetimeSeparator = view.FindViewById<TextView>(Resource.Id.textview_datetime_value);
                    datetimeSeparator.Text = groupedFlightList[position].DateString;
                    break;


                default:
                    if (convertView == null)
                    {
                        view = _activity.LayoutInflater.Inflate(Resource.Layout.FlightListItemPlanned, parent, false);
                    }
                    else
                    {
                        // The airline image view is found only in the flight layout, so its
                        // absence shows the recycled view is a separator and must not be reused.
                        var checkPlanned = convertView.FindViewById<ImageViewAsync>(Resource.Id.imageview_airline);
                        if (checkPlanned == null)
                        {
                            view = _activity.LayoutInflater.Inflate(Resource.Layout.FlightListItemPlanned, parent, false);
                        }
                        else
                        {
                            view = convertView;
                        }
                    }

                    var imageviewAirline = view.FindViewById<ImageViewAsync>(Resource.Id.imageview_airline);


                    var cityFlightTime = view.FindViewById<TextView>(Resource.Id.textview_from_value);
                    var airlinenumberFlightNumber = view.FindViewById<TextView>(Resource.Id.textview_flightnumber_value);

                    var terminalNumber = view.FindViewById<TextView>(Resource.Id.textview_terminal_value);
                    var statusText = view.FindViewById<TextView>(Resource.Id.textview_status_value);

                    var imageviewPin = view.FindViewById<ImageView>(Resource.Id.imageview_pin);
                    var imageviewArrowDepartue = view.FindViewById<ImageView>(Resource.Id.imageview_arrow_departure);

                    // The image loads asynchronously into the view; ToString is called on
                    // ImageAirlineUrl, so a null URL throws NullReferenceException here.
                    ImageService.Instance.LoadUrl(
                    imageUrl: groupedFlightList[position].ImageAirlineUrl.ToString())
                    .Into(imageviewAirline);

                    // Time and city are joined with two spaces, so FlightTime "10:30" and City
                    // "Paris" show as "10:30  Paris".
                    cityFlightTime.Text = groupedFlightList[position].FlightTime + "  " + groupedFlightList[position].City;
                    airlinenumberFlightNumber.Text = groupedFlightList[position].AirlineFlightNumber;

                    terminalNumber.Text = TerminalConverter.ConvertTerminal(groupedFlightList[position].Terminal);
                    statusText.Text = StatusConverter.ConvertStatus(groupedFlightList[position].TerminalStatus, _currentLanguage);

                    // ListIdentifier is read from the adapter attached to the parent ListView
                    // rather than from this instance's own property.
                    if (_adapter.ListIdentifier != "Personal")
                    {

                        // Outside the Personal list, a pinned flight shows a blue pin when its
                        // status is NotificationOnly and a red pin otherwise, and an unpinned
                        // flight hides the pin. Visibility is set in both branches so a recycled
                        // row never keeps an old pin.
                        if (groupedFlightList[position].Pinned)
                        {
                            if (groupedFlightList[position].NotificationStatus == (int)NotificationStatus.NotificationOnly)
                            {
                                imageviewPin.SetImageResource(Resource.Drawable.pin_blue);
                            }
                            else
                            {
                                imageviewPin.SetImageResource(Resource.Drawable.pin_red);
                            }
                            imageviewPin.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            imageviewPin.Visibility = ViewStates.Invisible;
                        }
                    }
                    else
                    {
                        // In the Personal list the pin is hidden first and shown, in blue, only
                        // for NotificationOnly. The arrow points up for departures and down for
                        // every other flight type.
                        imageviewPin.Visibility = ViewStates.Invisible;

                        if (groupedFlightList[position].FlightType == (int)Domain.Realm.FlightType.Departure)
                        {
                            imageviewArrowDepartue.SetImageResource(Resource.Drawable.upnavy);
                        }
                        else
                        {
                            imageviewArrowDepartue.SetImageResource(Resource.Drawable.downnavy);
                        }

                        if (groupedFlightList[position].NotificationStatus == (int)NotificationStatus.NotificationOnly)
                        {
                            imageviewPin.Visibility = ViewStates.Visible;
                            imageviewPin.SetImageResource(Resource.Drawable.pin_blue);
                        }
                    }

                    break;
            }

            return view;
        }

        /// <summary>
        /// Separator rows cannot be clicked or selected; Data rows and any unknown row type are
        /// enabled.
        /// </summary>
        public override bool IsEnabled(int position)
        {
            int rowType = groupedFlightList[position].RowType;
            switch (rowType)
            {
                case ((int)FlightListAdapterDataType.Separator):
                    return false;
                case ((int)FlightListAdapterDataType.Data):
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Count comes from the displayed copy, and it matches the source list after each update.
        /// </summary>
        public override int Count
        {
            get
            {
                return groupedFlightList.Count;
            }
        }      
    }
}
