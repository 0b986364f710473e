/*
 * Keeps an undo/redo history as one list and a cursor: entries up to CurrentIndex are applied and
 * undoable, and entries after it are redoable. Undo, Redo and AddAction move the cursor.
 * ClearInvalid and RemoveWhere prune entries while keeping the cursor on the same applied action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DataModel.Data.DataManagement
{
	public class ActionManager : INotifyPropertyChanged
	{
		private int _currentIndex;


		/// <summary>
		/// A value of -1 means no action is applied. The setter also raises changes for UndoAction
		/// and RedoAction, because both are derived from this index.
		/// </summary>
		protected int CurrentIndex
		{
			get
			{
				return _currentIndex;
			}
			set
			{
				_currentIndex = value;
				OnPropertyChanged("CurrentIndex");
				OnPropertyChanged("UndoAction");
				OnPropertyChanged("RedoAction");
			}
		}

		public List<BaseAction> Actions { get; set; }
		public BaseAction UndoAction
		{
			get
			{
				if (CurrentIndex != -1)
					return Actions[CurrentIndex];
				else
					return null;
			}
		}
		public BaseAction RedoAction
		{
			get
			{
				if (CurrentIndex < Actions.Count - 1)
					return Actions[CurrentIndex + 1];
				else
					return null;
			}
		}


		public ActionManager()
		{
			CurrentIndex = -1;
			Actions = new List<BaseAction>();
		}


		public void Undo()
		{
			if (CurrentIndex == -1)
				return;

			Actions[CurrentIndex].Undo();
			CurrentIndex--;
		}
		public void Redo()
		{
			if (CurrentIndex >= Actions.Count - 1)
				return;

			Actions[CurrentIndex + 1].Execute();
			CurrentIndex++;
		}

		/// <summary>
		/// Drops the redo tail first: with 5 actions and CurrentIndex 2, it removes indices 3 and
		/// 4, then appends and advances the cursor to 3. The action itself is not executed here.
		/// </summary>
		public virtual void AddAction(BaseAction Action)
		{
			Actions.RemoveRange(CurrentIndex + 1, Actions.Count - CurrentIndex - 1);

			Actions.Add(Action);

			CurrentIndex++;
		}
		public void ClearInvalid()
		{
			for (int i = CurrentIndex + 1; i < Actions.Count; i++)
				if (!Actions[i].IsValid())
				{
					Actions.RemoveAt(i);
					i--;
				}

			if (Actions.Count > 0)
			{
				// Walking backwards means each removal only shifts entries already visited, so no
				// index step-back is needed, unlike the forward loop above.
				for (int i = CurrentIndex; i >= 0; i--)
					if (!Actions[i].IsValid())
					{
						Actions.RemoveAt(i);
						CurrentIndex--;
					}
			}
			else
				CurrentIndex = -1;
		}
		public void RemoveWhere(Func<BaseAction, bool> Predicate)
		{
			for (int i = 0; i < Actions.Count; i++)
				if (Predicate(Actions[i]))
				{
					Actions.RemoveAt(i);
					if (i <= CurrentIndex)
						CurrentIndex--;
					i--;
				}
		}


		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string PropName)
		{
			if (PropertyChanged != null)
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(PropName));
		}
	}
}
