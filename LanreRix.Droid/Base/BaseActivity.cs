/*
 * Gives every screen a view model of its own type, resolved from ServiceContainer when the
 * activity object is constructed. It also creates a progress dialog in OnCreate and provides an
 * alert dialog that shows an exception's message.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using CalneTix.Core.ViewModels;
using Android.OS;
using Android.Support.V4.App;
using CalneTix.Core.Helpers;

namespace LanreRix.Droid
{
    public abstract class BaseActivity<TViewModel> : AppCompatActivity where TViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved during construction, before OnCreate runs, so TViewModel must already be
        /// registered in ServiceContainer or this initializer fails.
        /// </summary>
        public readonly TViewModel viewModel = ServiceContainer.Resolve<TViewModel>();
        public ProgressDialog progress;
        protected override void OnCreate(Bundle bundle)
        {
            // Each activity builds its fragments anew with their data: the system is not to recreate them.
            base.OnCreate(null);

            progress = new ProgressDialog(this);
            // Back and outside taps cannot dismiss this dialog, so each subclass must call Hide
            // itself once its work finishes.
            progress.SetCancelable(false);
        }



        protected void DisplayError(Exception exc)
        {
            string message;

            // Exceptions that reach here through awaited or waited tasks may arrive wrapped. Only
            // the first inner exception's message is shown, and any others are dropped.
            if (exc is AggregateException aggrExc)
            {
                message = aggrExc.InnerExceptions.First().Message;
            }
            else
            {
                message = exc.Message;
            }

            new Android.Support.V7.App.AlertDialog.Builder(this)
                    .SetTitle(Resource.String.label_error)
                    .SetMessage(message)
                    .SetPositiveButton(Android.Resource.String.Ok, (IDialogInterfaceOnClickListener)null)
                    .Show();
        }
    }
}
