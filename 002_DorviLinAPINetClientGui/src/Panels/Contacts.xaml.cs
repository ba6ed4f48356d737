/*
 * A WPF panel for looking up, checking, creating, updating and transferring contacts under the
 * top-level domain chosen in comboBoxTld, with every operation going through App.api. The TLD
 * choices arrive through App.TldListLoaded. A user's choice is broadcast with
 * App.FireSelectedTldChanged, and choices made elsewhere come back through App.SelectedTldChanged.
 * Each selection change reshapes the form for the chosen TLD and reloads the contact list.
 * desiredTldName is restored by LoadState and remembers which TLD to select once the list exists.
 * Control updates are wrapped in Dispatcher.Invoke, and operations that change data ask
 * App.UserConfirmOrder first and then raise App.FireOrdersChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Xml.Linq;

using NLog;

using DorviLin.API.NetClient.Gui.Common;
using DorviLin.API.NetClient.Gui.Properties;

namespace DorviLin.API.NetClient.Gui.Panels
	{
	public partial class Contacts: BasePanel
		{
		/// <summary>
		/// Shared by all instances; every catch block below logs here before calling App.ShowError.
		/// </summary>
		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Row item for listViewContacts, carrying only one identifier string returned by
		/// DomainContactGetAll.
		/// </summary>
		public class Contact
			{
			private string _ID;
			public string ID
				{
				get
					{
					return _ID;
					}
				set
					{
					_ID = value;
					}
				}
			}

		/// <summary>
		/// Filled once in the constructor from CountryCodes; the SelectedCountryCode setter
		/// searches it.
		/// </summary>
		private ObservableCollection<Country> _CountryList;
		public ObservableCollection<Country> CountryList
			{
			get
				{
				return _CountryList;
				}
			private set
				{
				_CountryList = value;
				}
			}
		/// <summary>
		/// Reading gives the Code of the selected Country, or null if nothing is selected. Writing
		/// runs on the UI thread and selects the first Country whose Code equals the value, or
		/// clears the selection if none does, so an unknown or null code leaves the combo box
		/// empty.
		/// </summary>
		public String SelectedCountryCode
			{
			get
				{
				if (this.comboBoxCountry.SelectedItem == null)
					{
					return null;
					}
				else
					{
					return ((Country)this.comboBoxCountry.SelectedItem).Code;
					}
				}
			set
				{
				Dispatcher.Invoke(new Action(() =>
					{
					foreach (Country country in this.CountryList)
						{
						if (country.Code == value)
							{
							this.comboBoxCountry.SelectedItem = country;
							return;
							}
						}
					this.comboBoxCountry.SelectedItem = null;
					}));
				}
			}

		/// <summary>
		/// Starts empty and is rebuilt each time App_TldListLoaded runs.
		/// </summary>
		private ObservableCollection<Tld> _TldList;
		public ObservableCollection<Tld> TldList
			{
			get
				{
				return _TldList;
				}
			private set
				{
				_TldList = value;
				}
			}

		/// <summary>
		/// Null while nothing is selected; every API call in this panel passes it as the TLD
		/// argument.
		/// </summary>
		public String SelectedTldName
			{
			get
				{
				if (this.comboBoxTld.SelectedItem == null)
					{
					return null;
					}
				else
					{
					return ((Tld)this.comboBoxTld.SelectedItem).Name;
					}
				}
			}

		/// <summary>
		/// Cleared and refilled by ContactGetAll for the current TLD.
		/// </summary>
		private ObservableCollection<Contact> _ContactList;
		public ObservableCollection<Contact> ContactList
			{
			get
				{
				return _ContactList;
				}
			private set
				{
				_ContactList = value;
				}
			}

		/// <summary>
		/// When something is selected but the TldList control
		/// has not been populated yet, we remember the desired
		/// TLD and select it after the control has been populated
		/// </summary>
		private String desiredTldName = null;

		/// <summary>
		/// The collections are created before InitializeComponent. SelectedCountryCode is set
		/// afterwards because its setter touches comboBoxCountry, which is only assigned by
		/// InitializeComponent.
		/// </summary>
		public Contacts()
			{
			CountryList = CountryCodes.GetObservableCollection();
			TldList = new ObservableCollection<Tld>();
			ContactList = new ObservableCollection<Contact>();

			InitializeComponent();

			SelectedCountryCode = "CZ";
			App.TldListLoaded += App_TldListLoaded;
			App.SelectedTldChanged += App_SelectedTldChanged;
			}

		/// <summary>
		/// Load state from serialized state of one panel. Panel itself can not restore size and position, only
		/// parent control (e.g. BasePanel or DocumentWindow), which has information about panel size and position.
		/// </summary>
		/// <param name="docRoot"></param>
		public override void LoadState(XElement docRoot)
			{
			// Panel specific data
			XElement contactsElement = docRoot.Element("contacts");
			// Only the name is stored here, not a selection, since TldList may still be empty;
			// App_TldListLoaded applies it later. Each of the four child elements must exist,
			// because Element returns null for a missing one and reading Value on it throws.
			this.desiredTldName = contactsElement.Element("selectedtld").Value;
			// Only the text "1" restores an expanded state; any other value leaves the expander
			// collapsed.
			this.expanderCheck.IsExpanded = (contactsElement.Element("expanderCheck").Value == "1");
			this.expanderInfo.IsExpanded = (contactsElement.Element("expanderInfo").Value == "1");
			this.expanderTransfer.IsExpanded = (contactsElement.Element("expanderTransfer").Value == "1");
			}

		/// <summary>
		/// Serializes panel state including panel size and position
		/// </summary>
		/// <param name="docRoot"></param>
		public override void SaveState(XElement docRoot)
			{
			// Panel specific data
			XElement contactsElement = new XElement("contacts");
			// The container is attached first, then filled with the four children in the same
			// names and "1"/"0" format that LoadState reads.
			docRoot.Add(contactsElement);

			XElement elemSelectedTld = new XElement("selectedtld");
			elemSelectedTld.Value = Utils.NullToEmpty(this.SelectedTldName);
			XElement expanderCheck = new XElement("expanderCheck");
			expanderCheck.Value = this.expanderCheck.IsExpanded ? "1" : "0";
			XElement expanderInfo = new XElement("expanderInfo");
			expanderInfo.Value = this.expanderInfo.IsExpanded ? "1" : "0";
			XElement expanderTransfer = new XElement("expanderTransfer");
			expanderTransfer.Value = this.expanderTransfer.IsExpanded ? "1" : "0";
			contactsElement.Add(elemSelectedTld, expanderCheck, expanderInfo, expanderTransfer);
			}

		/// <summary>
		/// Rebuilds TldList on the UI thread and then picks what to select. A match for
		/// desiredTldName wins, then App.DEFAULT_TLD_NAME, and otherwise nothing is selected. For
		/// example, with ["cz","eu"] and desiredTldName "eu", "eu" is selected even though the
		/// default also matches. If a name appears twice, the later entry is the one kept.
		/// </summary>
		private void App_TldListLoaded(String[] newTldList)
			{
			Dispatcher.Invoke(new Action(() =>
				{
				// Populate the tld list
				this.TldList.Clear();
				Tld desiredTld = null;
				Tld czTld = null;
				foreach (String tldName in newTldList)
					{
					var tld = new Tld();
					tld.Name = tldName;
					this.TldList.Add(tld);
					if(tldName==this.desiredTldName)
						{
						desiredTld = tld;
						}
					if(tldName==App.DEFAULT_TLD_NAME)
						{
						czTld = tld;
						}
					}
				if (desiredTld != null)
					{
					this.comboBoxTld.SelectedValue = desiredTld;
					return;
					}
				if(czTld!=null)
					{
					this.comboBoxTld.SelectedValue = czTld;
					return;
					}
				}));
			}

		/// <summary>
		/// Runs on every selection change, including ones set in code by App_TldListLoaded or
		/// App_SelectedTldChanged. A null selection neither updates desiredTldName nor broadcasts,
		/// but the form is still reshaped and the contact list reloaded.
		/// </summary>
		private void comboBoxTld_SelectionChanged(object sender, SelectionChangedEventArgs e)
			{
			// Always that the TLD control changes, the 'desiredTldName' is set, so we have a record
			// what the user last chose in the control...
			// (It could also be cleared when the control is populated, allowing for 'reset' functionality, but no)
			// (The tradeoff is that in this control, desiredTldName and SelectedTld are always the same and in others not)
			if (this.comboBoxTld.SelectedValue != null)
				{
				this.desiredTldName = this.SelectedTldName;
				App.FireSelectedTldChanged(this.SelectedTldName);
				}
			this.ShowHideFormFields();
			this.ContactGetAll(false);
			}

		/// <summary>
		/// The equality check stops this panel from reselecting when the broadcast it just sent
		/// comes back to it. A name missing from TldList is ignored and the current selection is
		/// kept.
		/// </summary>
		private void App_SelectedTldChanged(String newTldName)
			{
			if (newTldName != this.SelectedTldName)
				{
				// Select the desired Tld when we are signaled by parrent app that the selected Tld has changed
				Tld newTld = (from tld in this.TldList where tld.Name == newTldName select tld).FirstOrDefault();
				if (newTld != null)
					{
					Dispatcher.Invoke(new Action(() =>
					{
						this.comboBoxTld.SelectedItem = newTld;
					}));
					}
				}
			}

		/// <summary>
		/// The TLD is read before Invoke and captured by the lambda. For "cz" the extra rows take
		/// automatic height, the Update and Create buttons move to grid rows 15 and 17, and the
		/// check, transfer and send-auth-info controls are shown. For any other TLD, including
		/// null, those rows shrink to 0 pixels, the buttons move to rows 5 and 7 and those controls
		/// collapse. The form panel is made visible in both cases.
		/// </summary>
		private void ShowHideFormFields()
			{
			String tld = this.SelectedTldName;
			Dispatcher.Invoke(new Action(() =>
			{
				GridLength czOnlyRowHeight;
				if (tld == "cz")
					{
					czOnlyRowHeight = GridLength.Auto;
					Grid.SetRow(this.buttonUpdate, 15);
					Grid.SetRow(this.buttonCreate, 17);
					this.buttonSendAuthInfo.Visibility = Visibility.Visible;
					this.expanderCheck.Visibility = Visibility.Visible;
					this.expanderTransfer.Visibility = Visibility.Visible;
					}
				else
					{
					czOnlyRowHeight = new GridLength(0, GridUnitType.Pixel);
					Grid.SetRow(this.buttonUpdate, 5);
					Grid.SetRow(this.buttonCreate, 7);
					this.buttonSendAuthInfo.Visibility = Visibility.Collapsed;
					this.expanderCheck.Visibility = Visibility.Collapsed;
					this.expanderTransfer.Visibility = Visibility.Collapsed;
					}
				this.rowVat.Height = czOnlyRowHeight;
				this.rowFax.Height = czOnlyRowHeight;
				this.rowIdentType.Height = czOnlyRowHeight;
				this.rowIdentValue.Height = czOnlyRowHeight;
				this.rowNotifyEmail.Height = czOnlyRowHeight;
				this.rowAuthInfo.Height = czOnlyRowHeight;
				this.rowHideWhois1.Height = czOnlyRowHeight;
				this.rowHideWhois2.Height = czOnlyRowHeight;
				this.rowHideWhois3.Height = czOnlyRowHeight;
				this.stackPanelForm.Visibility = Visibility.Visible;
			}));
			}

		/// <summary>
		/// The list is cleared before the TLD check, so contacts from a previous TLD disappear even
		/// when no TLD is selected or the call fails. statusBar is passed through unchanged: false
		/// after a selection change, true from the Refresh button.
		/// </summary>
		private void ContactGetAll(bool statusBar)
			{
			Dispatcher.Invoke(new Action(() =>
			{
				this.ContactList.Clear();
			}));
			// Because the API takes this as an out parameter, whatever the callee assigned before
			// throwing is what ShowError receives; if nothing was assigned, it receives null.
			CommandResult commandResult = null;
			if (this.SelectedTldName != null)
				{
				try
					{
					List<String> result = App.api.DomainContactGetAll(out commandResult, statusBar, this.SelectedTldName);
					this.Dispatcher.Invoke(new Action(() =>
						{
						foreach (String element in result)
							{
							Contact newContact = new Contact();
							newContact.ID = element;
							this.ContactList.Add(newContact);
							}
						}));
					}
				catch (Exception exc)
					{
					logger.ErrorException(String.Empty, exc);
					App.ShowError(commandResult, exc);
					}
				}
			}

		private void buttonRefresh_Click(object sender, RoutedEventArgs e)
			{
			this.ContactGetAll(true);
			}

		/// <summary>
		/// A true result means the ID already exists, so the failure image and "taken" text are
		/// shown; false shows the success image.
		/// </summary>
		private void buttonCheck_Click(object sender, RoutedEventArgs e)
			{
			if (this.SelectedTldName != null)
				{
				CommandResult commandResult = null;
				try
					{
					bool result = App.api.DomainContactCheck(out commandResult, true, this.textBoxCheckID.Text, this.SelectedTldName);
					this.Dispatcher.Invoke(new Action(() =>
						{
						if (result)
							{
							this.imageCheckSuccess.Visibility = Visibility.Collapsed;
							this.imageCheckFailure.Visibility = Visibility.Visible;
							this.textBlockCheckResult.Text = "Contact ID is already taken";
							}
						else
							{
							this.imageCheckSuccess.Visibility = Visibility.Visible;
							this.imageCheckFailure.Visibility = Visibility.Collapsed;
							this.textBlockCheckResult.Text = "Contact ID is free to take";
							}
						this.stackPanelCheckResult.Visibility = Visibility.Visible;
						}));
					}
				catch (Exception exc)
					{
					logger.ErrorException(String.Empty, exc);
					App.ShowError(commandResult, exc);
					}
				}
			}

		/// <summary>
		/// Hides any previous check result as soon as the ID is edited, so the message never
		/// describes a different ID.
		/// </summary>
		private void textBoxCheckID_TextChanged(object sender, TextChangedEventArgs e)
			{
			this.stackPanelCheckResult.Visibility = Visibility.Collapsed;
			}

		/// <summary>
		/// Loads the full record of the clicked contact and copies its ID into the form, check and
		/// transfer boxes so all three operations target it.
		/// </summary>
		private void listViewContacts_SelectionChanged(object sender, SelectionChangedEventArgs e)
			{
			if (this.SelectedTldName != null && this.listViewContacts.SelectedItem != null)
				{
				CommandResult commandResult = null;
				try
					{
					Contact contact = (Contact)this.listViewContacts.SelectedItem;
					DomainContactInfoResult result = App.api.DomainContactInfo(out commandResult, false, contact.ID, this.SelectedTldName);
					this.Dispatcher.Invoke(new Action(() =>
						{
						this.textBoxID.Text = result.ID;
						this.textBoxCheckID.Text = result.ID;
						this.textBoxTransferID.Text = result.ID;
						this.textBoxName.Text = result.Name;
						this.textBoxOrganization.Text = result.Organization;
						this.textBoxCity.Text = result.City;
						this.textBoxStreet.Text = result.Street;
						this.textBoxPostalCode.Text = result.PostalCode;
						this.SelectedCountryCode = result.CountryCode;
						this.textBoxEmail.Text = result.Email;
						this.textBoxPhone.Text = result.Phone;
						this.textBoxVat.Text = result.Vat;
						this.textBoxFax.Text = result.Fax;
						// The index is reset first so that an IdentType matching no item's Content
						// text leaves the combo box empty, rather than showing the previous
						// contact's value.
						this.comboBoxIdentType.SelectedIndex = -1;
						foreach (ComboBoxItem item in this.comboBoxIdentType.Items)
							{
							if (item.Content.ToString() == result.IdentType)
								{
								this.comboBoxIdentType.SelectedItem = item;
								break;
								}
							}
						this.textBoxIdentValue.Text = result.IdentValue;
						this.textBoxNotifyEmail.Text = result.NotifyEmail;
						// Each checkbox is ticked when its keyword is in HideWhois; the update and
						// create handlers use the same six keywords when building the list back.
						this.checkBoxPhone.IsChecked = result.HideWhois.Contains("phone");
						this.checkBoxFax.IsChecked = result.HideWhois.Contains("fax");
						this.checkBoxEmail.IsChecked = result.HideWhois.Contains("email");
						this.checkBoxVat.IsChecked = result.HideWhois.Contains("vat");
						this.checkBoxIdent.IsChecked = result.HideWhois.Contains("ident");
						this.checkBoxNotifyEmail.IsChecked = result.HideWhois.Contains("notifyemail");
						}));
					}
				catch (Exception exc)
					{
					logger.ErrorException(String.Empty, exc);
					App.ShowError(commandResult, exc);
					}
				}
			}

		/// <summary>
		/// Uses the ID in the main form. There is no check for a selected TLD here, so a null TLD
		/// is passed straight to the API. The confirmation box appears only when
		/// Settings.Default.ErrorMessageBoxes is true.
		/// </summary>
		private void buttonSendAuthInfo_Click(object sender, RoutedEventArgs e)
			{
			CommandResult commandResult = null;
			try
				{
				App.api.DomainContactSendAuthInfo(out commandResult, true, this.textBoxID.Text, this.SelectedTldName);
				if (Settings.Default.ErrorMessageBoxes) App.MessageBox("Auth info was successfully sent.");
				}
			catch (Exception exc)
				{
				logger.ErrorException(String.Empty, exc);
				App.ShowError(commandResult, exc);
				}
			}

		/// <summary>
		/// Reads the ident type and hide-whois flags before asking for confirmation. A notify email
		/// made only of whitespace is sent as null, and the auth info box fills the argument
		/// position where Create sends name and organization.
		/// </summary>
		private void buttonUpdate_Click(object sender, RoutedEventArgs e)
			{
			String identType = (this.comboBoxIdentType.SelectedItem == null) ? null : ((ComboBoxItem)this.comboBoxIdentType.SelectedItem).Content.ToString();
			List<String> hideWhois = new List<String>();
			if (this.checkBoxPhone.IsChecked == true) hideWhois.Add("phone");
			if (this.checkBoxFax.IsChecked == true) hideWhois.Add("fax");
			if (this.checkBoxEmail.IsChecked == true) hideWhois.Add("email");
			if (this.checkBoxVat.IsChecked == true) hideWhois.Add("vat");
			if (this.checkBoxIdent.IsChecked == true) hideWhois.Add("ident");
			if (this.checkBoxNotifyEmail.IsChecked == true) hideWhois.Add("notifyemail");
			CommandResult commandResult = null;
			try
				{
				if (App.UserConfirmOrder())
					{
					App.api.DomainContactUpdate(out commandResult, true,
						this.textBoxID.Text, this.SelectedTldName, this.textBoxAuthInfo.Text,
						this.textBoxCity.Text, this.textBoxStreet.Text, this.textBoxPostalCode.Text, this.SelectedCountryCode, String.Empty,
						this.textBoxEmail.Text, this.textBoxPhone.Text, this.textBoxVat.Text, this.textBoxFax.Text, String.IsNullOrWhiteSpace(this.textBoxNotifyEmail.Text) ? null : this.textBoxNotifyEmail.Text,
						identType, this.textBoxIdentValue.Text,
						hideWhois);
					App.FireOrdersChanged();
					}
				}
			catch (Exception exc)
				{
				logger.ErrorException(String.Empty, exc);
				App.ShowError(commandResult, exc);
				}
			}

		/// <summary>
		/// Builds the same hide-whois and ident values as Update but sends name and organization
		/// instead of auth info.
		/// </summary>
		private void buttonCreate_Click(object sender, RoutedEventArgs e)
			{
			String identType = (this.comboBoxIdentType.SelectedItem == null) ? null : ((ComboBoxItem)this.comboBoxIdentType.SelectedItem).Content.ToString();
			List<String> hideWhois = new List<String>();
			if (this.checkBoxPhone.IsChecked == true) hideWhois.Add("phone");
			if (this.checkBoxFax.IsChecked == true) hideWhois.Add("fax");
			if (this.checkBoxEmail.IsChecked == true) hideWhois.Add("email");
			if (this.checkBoxVat.IsChecked == true) hideWhois.Add("vat");
			if (this.checkBoxIdent.IsChecked == true) hideWhois.Add("ident");
			if (this.checkBoxNotifyEmail.IsChecked == true) hideWhois.Add("notifyemail");
			CommandResult commandResult = null;
			try
				{
				if (App.UserConfirmOrder())
					{
					App.api.DomainContactCreate(out commandResult, true,
						this.textBoxID.Text, this.SelectedTldName, this.textBoxName.Text, this.textBoxOrganization.Text,
						this.textBoxCity.Text, this.textBoxStreet.Text, this.textBoxPostalCode.Text, this.SelectedCountryCode, String.Empty,
						this.textBoxEmail.Text, this.textBoxPhone.Text, this.textBoxVat.Text, this.textBoxFax.Text, String.IsNullOrWhiteSpace(this.textBoxNotifyEmail.Text) ? null : this.textBoxNotifyEmail.Text,
						identType, this.textBoxIdentValue.Text,
						hideWhois);
					App.FireOrdersChanged();
					}
				}
			catch (Exception exc)
				{
				logger.ErrorException(String.Empty, exc);
				App.ShowError(commandResult, exc);
				}
			}

		/// <summary>
		/// Uses the separate transfer ID and transfer auth info boxes rather than the main form
		/// fields.
		/// </summary>
		private void buttonTransfer_Click(object sender, RoutedEventArgs e)
			{
			CommandResult commandResult = null;
			try
				{
				if (App.UserConfirmOrder())
					{
					App.api.DomainContactTransfer(out commandResult, true, this.textBoxTransferID.Text, this.SelectedTldName, this.textBoxTransferAuthInfo.Text);
					App.FireOrdersChanged();
					}
				}
			catch (Exception exc)
				{
				logger.ErrorException(String.Empty, exc);
				App.ShowError(commandResult, exc);
				}
			}
		}
	}
