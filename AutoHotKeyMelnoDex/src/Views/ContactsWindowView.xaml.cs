/*
 * Code-behind of the contacts window. On load it refreshes the tabs file, binds the tabs and
 * contacts, and filters the contacts view by the selected tab and the filter text. It then passes
 * the contacts to the resolved ContactsStatusTracker and awaits its status update; the Closed
 * handler clears the tracker's running flag. Changing the tab or the filter text re-runs the
 * filter, and a double-click dials the selected contact. Both the call and the tracker report
 * through ShowStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using AutoHotKeyLibrary;
using AutoHotKeyMelnoDex.Adapters;
using Autofac;
using NLog;

namespace AutoHotKeyMelnoDex.Views
{
    public partial class ContactsWindowView
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly ContactsStatusTracker _contactsStatusTracker = App.AutofacContainer.Resolve<ContactsStatusTracker>();

        private ICollectionView _contactsView;

        public ContactsWindowView()
        {
            InitializeComponent();
            Loaded += ContactsWindowView_Loaded;
            // This is the only place the window turns the flag off after the Loaded handler sets
            // it.
            Closed += (sender, e) => _contactsStatusTracker.IsCallStatisticsTrackerRunning = false;
        }

        /// <summary>
        /// Refreshes the tabs file from the server, shows the contacts and their tabs, then keeps
        /// the contacts' status up to date while the window is open.
        /// </summary>
        private async void ContactsWindowView_Loaded(object sender, RoutedEventArgs e)
        {
            // This is awaited before the adapters are created, so the tabs file refresh has
            // finished by then.
            await Utilities.UpdatingContactTabsFileAsync();

            IContactListContent contactListContent = new ContactListContentAdapter();
            IContactsTabList contactsTabList = new ContactListTabsAdapter();

            Tabs.ItemsSource = contactsTabList.TabNames;
            // This can raise SelectionChanged before _contactsView exists, which the null check in
            // Tabs_SelectionChanged allows for. With no tabs, nothing is selected, and
            // IsContactShown treats that as the All tab.
            Tabs.SelectedIndex = 0;
            Contacts.ItemsSource = contactListContent.ContactsModelList;
            _contactsView = CollectionViewSource.GetDefaultView(Contacts.ItemsSource);
            _contactsView.Filter = IsContactShown;
            Filter.Focus();

            // The tracker gets the list and the schema before its flag is set and its update is
            // started.
            _contactsStatusTracker.ContactsModel = contactListContent.ContactsModelList;
            _contactsStatusTracker.SchemaExtensionsAndContacts = contactListContent.SchemaExtensionsAndContacts;
            _contactsStatusTracker.IsCallStatisticsTrackerRunning = true;
            await _contactsStatusTracker.UpdateContactsWindowStatusAsync(ShowStatus);
            logger.Debug("Contacts status tracker stopped");
        }

        /// <summary>
        /// A contact is shown when it belongs to the selected tab ("All" holds every contact) and
        /// its name or number holds the filter text.
        /// </summary>
        private bool IsContactShown(object item)
        {
            var contact = (ContactModel)item;
            // If the selected key is "sales", tabKey is "sales". With no selection, tabKey is the
            // All tab name, so every contact passes the tab test.
            var tabKey = Tabs.SelectedItem is KeyValuePair<string, TabContent> tab ? tab.Key : Utilities.AllAvailableContactsTabName;
            var isInTab = tabKey == Utilities.AllAvailableContactsTabName || contact.AutoTabNames.Contains(tabKey);
            // IndexOf returns 0 for an empty filter, so an empty box shows every contact of the
            // tab. Matching ignores case, so "ann" matches a label that holds "Ann".
            return isInTab && contact.ToolTipLabel.IndexOf(Filter.Text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The null check covers text changes that happen before Loaded creates the view.
        /// </summary>
        private void Filter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) => _contactsView?.Refresh();

        private void Tabs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) => _contactsView?.Refresh();

        private async void Contacts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Contacts.SelectedItem is ContactModel contact)
            {
                // Only a selected contact is dialed. The outcome message appears in the status
                // text.
                await Helpers.SendUserCallAsync(contact.PhoneNumber, ShowStatus);
            }
        }

        private void ShowStatus(bool isSuccessful, string message)
        {
            // isSuccessful is not used here. Each report replaces the previous message.
            textStatus.Text = message;
        }
    }
}
