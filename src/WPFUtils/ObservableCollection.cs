/*
 * Adds bulk add, remove and replace to the framework ObservableCollection. These write to the
 * inner Items list directly, so no per-item events fire, and then raise one shared set of
 * notifications.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace WPFUtils
{
	/// <summary>
	/// Batch operations raise a single Reset, with Count and Item[] changes, instead of one event
	/// per item.
	/// </summary>
	public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
	{
		public ObservableCollection()
		{
		}

		public ObservableCollection(IEnumerable<T> collection)
			: base(collection)
		{
		}

		public void AddRange(IEnumerable<T> collection)
		{
			foreach (T item in collection)
				Items.Add(item);
			OnBatchChanged();
		}

		public void RemoveRange(IEnumerable<T> collection)
		{
			// Each Remove drops the first equal item, and items not in the collection are skipped.
			foreach (T item in collection)
				Items.Remove(item);
			OnBatchChanged();
		}

		public void Replace(T item)
		{
			// Leaves the collection holding only this item.
			ReplaceRange(new T[] { item });
		}

		public void ReplaceRange(IEnumerable<T> collection)
		{
			// An empty input leaves the collection empty but still raises the notifications.
			Items.Clear();
			foreach (T item in collection)
				Items.Add(item);
			OnBatchChanged();
		}

		private void OnBatchChanged()
		{
			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			// Reset tells bound views to re-read the whole collection, because a batch cannot be
			// described as one change at one index.
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
