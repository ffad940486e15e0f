using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LOLRecord2
{
	/// <summary>
	/// Puts the current language's texts on controls and replaces them when the language changes.
	/// </summary>
	public class Localization : Utils.Localization
	{
		/// <summary>
		/// A localized element: the property that shows its text, the key, the English text (for
		/// a ToolTip keyed by the element's name: the ToolTip it had) and the value last set.
		/// </summary>
		private class Entry
		{
			public WeakReference Element;
			public DependencyProperty Property;
			public string Key;
			public object English;
			public object Shown;
			public bool ByName;
		}

		// The elements are held weakly, so closed windows can still be collected.
		private static readonly ConditionalWeakTable<DependencyObject, Entry> entries = new ConditionalWeakTable<DependencyObject, Entry>();
		private static readonly List<Entry> entryList = new List<Entry>();
		private static int pruneAt = 64;

		static Localization()
		{
			LanguageChanged += ReapplyAll;
		}

		public static void LocalizeControl(object control)
		{
			LocalizeControl(control, null);
		}

		/// <summary>
		/// Sets the control's Content, Header, Text or string ToolTip from the key, by default its
		/// current (English) text. A control with none of these gets the ToolTip keyed by its
		/// name, only when the language has one.
		/// </summary>
		public static void LocalizeControl(object control, string key)
		{
			var element = control as DependencyObject;
			if (element == null)
				return;
			lock (entryList) {
				DependencyProperty property = TextProperty(element);
				bool byName = property == null;
				if (byName)
					property = ToolTipService.ToolTipProperty;
				Entry entry;
				// Localized again (e.g. on a second Loaded) with its text unchanged: keep its key.
				if (key == null && entries.TryGetValue(element, out entry) && entry.Property == property && Equals(element.GetValue(property), entry.Shown)) {
					Apply(element, entry);
					return;
				}
				if (byName) {
					key = key ?? (string)element.GetValue(FrameworkElement.NameProperty);
					if (String.IsNullOrEmpty(key))
						return;
				}
				entry = entries.GetValue(element, NewEntry);
				entry.Property = property;
				entry.English = element.GetValue(property);
				entry.Key = key ?? (string)entry.English;
				entry.ByName = byName;
				Apply(element, entry);
			}
		}

		/// <summary>
		/// Localizes the control, or for a window its named children, and returns it.
		/// </summary>
		public static object Localize(object control)
		{
			var window = control as Window;
			if (window != null)
				LocalizeNamedChildren(window);
			else
				LocalizeControl(control);
			return control;
		}

		private static void LocalizeNamedChildren(DependencyObject parent)
		{
			foreach (object child in LogicalTreeHelper.GetChildren(parent)) {
				var element = child as DependencyObject;
				if (element == null)
					continue;
				if (!String.IsNullOrEmpty((string)element.GetValue(FrameworkElement.NameProperty)))
					LocalizeControl(element);
				LocalizeNamedChildren(element);
			}
		}

		private static DependencyProperty TextProperty(DependencyObject element)
		{
			if (element is ContentControl && HasText(((ContentControl)element).Content))
				return ContentControl.ContentProperty;
			if (element is HeaderedItemsControl && HasText(((HeaderedItemsControl)element).Header))
				return HeaderedItemsControl.HeaderProperty;
			if (element is TextBlock && HasText(((TextBlock)element).Text))
				return TextBlock.TextProperty;
			if (element is Run && HasText(((Run)element).Text))
				return Run.TextProperty;
			if (HasText(element.GetValue(ToolTipService.ToolTipProperty)))
				return ToolTipService.ToolTipProperty;
			return null;
		}

		private static bool HasText(object value)
		{
			return !String.IsNullOrEmpty(value as string);
		}

		private static Entry NewEntry(DependencyObject element)
		{
			if (entryList.Count >= pruneAt) {
				entryList.RemoveAll(e => !e.Element.IsAlive);
				pruneAt = Math.Max(64, entryList.Count * 2);
			}
			var entry = new Entry { Element = new WeakReference(element) };
			entryList.Add(entry);
			return entry;
		}

		private static void Apply(DependencyObject element, Entry entry)
		{
			object value = entry.ByName ? (Lookup(entry.Key) ?? entry.English) : GetLocString(entry.Key, (string)entry.English);
			if (!Equals(element.GetValue(entry.Property), value))
				element.SetValue(entry.Property, value);
			entry.Shown = value;
		}

		/// <summary>
		/// After a language change, every live localized element whose text was not changed since
		/// gets the new text, on its own thread.
		/// </summary>
		private static void ReapplyAll()
		{
			Entry[] all;
			lock (entryList) {
				entryList.RemoveAll(e => !e.Element.IsAlive);
				all = entryList.ToArray();
			}
			foreach (Entry entry in all) {
				var element = entry.Element.Target as DependencyObject;
				if (element == null)
					continue;
				Action reapply = delegate {
					lock (entryList) {
						if (Equals(element.GetValue(entry.Property), entry.Shown))
							Apply(element, entry);
					}
				};
				if (element.CheckAccess())
					reapply();
				else
					element.Dispatcher.BeginInvoke(reapply);
			}
		}
	}
}

namespace LOLRecord2.WPF
{
	/// <summary>
	/// The same localization under the name the WPF code calls.
	/// </summary>
	public class Localization : LOLRecord2.Localization
	{
	}
}
