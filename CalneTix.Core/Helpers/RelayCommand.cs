/*
 * Implements ICommand by wrapping a delegate, in a parameterless form and a generic form that
 * casts the command parameter to T. Each keeps an IsEnabled flag. Without a predicate the flag
 * stays true; with one, every CanExecute call re-evaluates the predicate and stores the result.
 * Execute calls the handler without consulting CanExecute.
 */
using System;
using System.Windows.Input;

namespace CalneTix.Core.Helpers
{
	public class RelayCommand : ICommand
	{
		readonly Action handler;
    bool isEnabled;
    readonly Func<bool> _canExecute;

    public RelayCommand(Action handler, Func<bool> canExecute = null)
		{
			this.handler = handler;
      this._canExecute = canExecute;
      if (canExecute == null)
      {
        this.IsEnabled = true;
      }
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				if (value != this.isEnabled)
				{
					this.isEnabled = value;
					if (CanExecuteChanged != null)
					{
						CanExecuteChanged (this, EventArgs.Empty);
					}
				}
			}
		}

		public bool CanExecute (object parameter)
		{
      if (_canExecute != null)
      {
        // The result is stored through the IsEnabled setter, so a CanExecute call that flips the
        // value also raises CanExecuteChanged.
        IsEnabled = _canExecute();
      }
      return IsEnabled;
		}

    public event EventHandler CanExecuteChanged;

		public void Execute (object parameter)
		{
			handler ();
		}

    public void RaiseCanExecuteChanged()
    {
      var ch = CanExecuteChanged;
      if (ch != null)
        ch(this, EventArgs.Empty);
    }
	}

  public class RelayCommand<T> : ICommand
  {
    readonly Action<T> handler;
    readonly Func<T, bool> canExecute;
    /// <summary>
    /// Starts true, unlike the non-generic field, which is false until the constructor or
    /// CanExecute sets it.
    /// </summary>
    bool isEnabled = true;

    public RelayCommand(Action<T> handler, Func<T, bool> canExecute = null)
    {
      this.handler = handler;
      this.canExecute = canExecute;
      if (canExecute == null)
      {
        this.IsEnabled = true;
      }
    }

    public bool IsEnabled
    {
      get { return isEnabled; }
      set
      {
        if (value != this.isEnabled)
        {
          this.isEnabled = value;
          if (CanExecuteChanged != null)
          {
            CanExecuteChanged(this, EventArgs.Empty);
          }
        }
      }
    }

    public bool CanExecute(object parameter)
    {
      // The cast throws if parameter is null and T is a value type, or if parameter is of an
      // unrelated type.
      if (canExecute != null) IsEnabled = canExecute((T)parameter);
      return IsEnabled;
    }

    public event EventHandler CanExecuteChanged;

    public void Execute(object parameter)
    {
      handler((T)parameter);
    }

    public void RaiseCanExecuteChanged()
    {
      var ch = CanExecuteChanged;
      if (ch != null)
        ch(this, EventArgs.Empty);
    }
  }
}
