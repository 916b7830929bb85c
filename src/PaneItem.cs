/*
 * Pane entry that pairs a localized title with the element that displays it. It subscribes to the
 * dictionary's language-changed event and re-raises PropertyChanged for Title, so bound headers
 * read the text again in the new language.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Concept.Utils;

namespace OStudioFramework
{
    public class PaneItem : IPaneItem, INotifyPropertyChanged
    {
        public const string TitlePropertyName = "Title";

        public PaneItem(IntlText title, UIElement displayer)
        {
            Title = title;
            Displayer = displayer;
            // The IntlText object itself never changes; the notification alone makes bindings
            // re-read its text.
            Concept.Utils.Intl.Dictionnary.SelectedLanguageChanged.Event += SelectedLanguageChangedEvent;
        }

        public IntlText Title { get; private set; }
        public UIElement Displayer { get; private set; }

        #region Events

        private void SelectedLanguageChangedEvent(object sender, EventArgs e)
        {
            DoPropertyChanged(TitlePropertyName);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void DoPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
