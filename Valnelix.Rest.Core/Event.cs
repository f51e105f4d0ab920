/*
 * Declares delegate types for events. Most take an object sender and an argument object from the
 * ValnelixEventArgs namespaces, and they come in sets per entity: singular and plural, each with
 * and without Received, as in Group, GroupReceived, Groups and GroupsReceived. A few receive only
 * the item with no sender, and two pass a web request or response object. Each delegate fixes only
 * the parameter list a handler must match; raising and subscribing happen where events of these
 * types are declared.
 */
namespace Valnelix.Rest.Core
{
    using System;
    using CommunicationsClient;
    using DataModel.DirectObjects.Beacons;
    using ValnelixEventArgs.Appliances;
    using ValnelixEventArgs.Backups;
    using ValnelixEventArgs.Diagnostics;
    using ValnelixEventArgs.Features;
    using ValnelixEventArgs.Firmwares;
    using ValnelixEventArgs.Gateways;
    using ValnelixEventArgs.GatewayMemorys;
    using ValnelixEventArgs.Groups;
    using ValnelixEventArgs.Licenses;
    using ValnelixEventArgs.Locations;
    using ValnelixEventArgs.Modules;
    using ValnelixEventArgs.Networks;
    using ValnelixEventArgs.Projects;
    using ValnelixEventArgs.Rules;
    using ValnelixEventArgs.Status;
    using ValnelixEventArgs.Strings;
    using ValnelixEventArgs.Telegrams;
    using ValnelixEventArgs.Users;

    /// <summary>
    /// The sender is typed Object here and object in later delegates; both name System.Object, so
    /// handlers match either in the same way.
    /// </summary>
    public delegate void AppliancesEventHandler(
        Object sender, AppliancesEventArgs e);

    /// <summary>
    /// Each Received variant takes its own argument type, AppliancesReceivedEventArgs rather than
    /// AppliancesEventArgs, so every event fixes which argument object its handlers get.
    /// </summary>
    public delegate void AppliancesReceivedEventHandler(
        Object sender, AppliancesReceivedEventArgs e);

    public delegate void BackupEventHandler(
        Object sender, BackupEventArgs e);

    public delegate void BackupReceivedEventHandler(
        Object sender, BackupReceivedEventArgs e);

    public delegate void BackupsEventHandler(
        Object sender, BackupsEventArgs e);
    // ReSharper disable InconsistentNaming
    public delegate void BackupsReceivedEventHandler(
        Object sender, BackupsReceivedEventArgs e);
    // ReSharper restore InconsistentNaming

    public delegate void BeaconReceivedEventHandler(
        Beacon beacon);

    /// <summary>
    /// Like the Beacon, Portal, Smile, Stretch and OperationalDataStore handlers, this receives
    /// only the item. A handler therefore can't tell from its arguments which instance raised the
    /// event.
    /// </summary>
    public delegate void DataWareHouseReceivedEventHandler(
        DataWareHouse dwh);

    /// <summary>
    /// Diagnostics have only a Received handler, with no plain or plural counterpart.
    /// </summary>
    public delegate void DiagnosticReceivedEventHandler(
        object sender, DiagnosticReceivedEventArgs e);

    public delegate void FeatureEventHandler(
        Object sender, FeatureEventArgs e);

    public delegate void FeatureReceivedEventHandler(
        Object sender, FeatureReceivedEventArgs e);

    public delegate void FeaturesEventHandler(
        Object sender, FeaturesEventArgs e);

    public delegate void FeaturesReceivedEventHandler(
        Object sender, FeaturesReceivedEventArgs e);

    public delegate void FirmwareEventHandler(
        Object sender, FirmwareEventArgs e);

    // ReSharper disable InconsistentNaming
    public delegate void FirmwareReceivedEventHandler(
        Object sender, FirmwareReceivedEventArgs e);
    // ReSharper restore InconsistentNaming

    public delegate void FirmwaresEventHandler(
        Object sender, FirmwaresEventArgs e);

    public delegate void FirmwaresReceivedEventHandler(
        Object sender, FirmwaresReceivedEventArgs e);

    public delegate void GatewayEventHandler(
        Object sender, GatewayEventArgs e);

    // ReSharper disable InconsistentNaming
    public delegate void GatewayMemoryReceivedEventHandler(
        Object sender, GatewayMemoryReceivedEventArgs e);
    // ReSharper restore InconsistentNaming

    public delegate void GatewayReceivedEventHandler(
        Object sender, GatewayReceivedEventArgs e);

    public delegate void GatewaysEventHandler(
        Object sender, GatewaysEventArgs e);

    public delegate void GatewaysReceivedEventHandler(
        Object sender, GatewaysReceivedEventArgs e);

    public delegate void GroupEventHandler(
        Object sender, GroupEventArgs e);

    public delegate void GroupReceivedEventHandler(
        Object sender, GroupReceivedEventArgs e);

    public delegate void GroupsEventHandler(
        Object sender, GroupsEventArgs e);

    public delegate void GroupsReceivedEventHandler(
        Object sender, GroupsReceivedEventArgs e);

    public delegate void LicenseEventHandler(
        Object sender, LicenseEventArgs e);

    public delegate void LicenseReceivedEventHandler(
        Object sender, LicenseReceivedEventArgs e);

    public delegate void LicensesEventHandler(
        Object sender, LicensesEventArgs e);

    public delegate void LicensesReceivedEventHandler(
        Object sender, LicensesReceivedEventArgs e);

    public delegate void LocationEventHandler(
        Object sender, LocationEventArgs e);

    public delegate void LocationReceivedEventHandler(
        Object sender, LocationReceivedEventArgs e);

    public delegate void LocationsEventHandler(
        Object sender, LocationsEventArgs e);

    public delegate void LocationsReceivedEventHandler(
        Object sender, LocationsReceivedEventArgs e);

    public delegate void ModuleEventHandler(
        Object sender, ModuleEventArgs e);

    public delegate void ModuleReceivedEventHandler(
        Object sender, ModuleReceivedEventArgs e);

    public delegate void ModulesEventHandler(
        Object sender, ModulesEventArgs e);

    public delegate void ModulesReceivedEventHandler(
        Object sender, ModulesReceivedEventArgs e);

    public delegate void NetworkEventHandler(
        Object sender, NetworkEventArgs e);

    public delegate void NetworkReceivedEventHandler(
        Object sender, NetworkReceivedEventArgs e);

    public delegate void NetworksEventHandler(
        Object sender, NetworksEventArgs e);

    public delegate void NetworksReceivedEventHandler(
        Object sender, NetworksReceivedEventArgs e);

    // ReSharper disable InconsistentNaming
    public delegate void OperationalDataStoreReceivedEventHandler(
        OperationalDataStore ods);
    // ReSharper restore InconsistentNaming

    public delegate void ValnelixWebRequestSent(
        Object sender, ValnelixWebRequest request);

    /// <summary>
    /// Together with ValnelixWebRequestSent, this passes the request or response object itself
    /// instead of an EventArgs, and neither name ends in EventHandler.
    /// </summary>
    public delegate void ValnelixWebResponseReceived(
        Object sender, ValnelixWebResponse response);

    /// <summary>
    /// Receives only the Portal item, with no sender.
    /// </summary>
    public delegate void PortalReceivedEventHandler(
        Portal portal);

    public delegate void ProjectEventHandler(
        Object sender, ProjectEventArgs e);

    public delegate void ProjectReceivedEventHandler(
        Object sender, ProjectReceivedEventArgs e);

    public delegate void ProjectsEventHandler(
        Object sender, ProjectsEventArgs e);

    public delegate void ProjectsReceivedEventHandler(
        Object sender, ProjectsReceivedEventArgs e);

    public delegate void RuleEventHandler(
        Object sender, RuleEventArgs e);

    public delegate void RuleReceivedEventHandler(
        object sender, RuleReceivedEventArgs e);

    public delegate void RulesEventHandler(
        object sender, RulesEventArgs e);

    public delegate void RulesReceivedEventHandler(
        object sender, RulesReceivedEventArgs e);

    /// <summary>
    /// Receives only the Smile item, with no sender.
    /// </summary>
    public delegate void SmileReceivedEventHandler(
        Smile smile);

    /// <summary>
    /// Takes two long counts and an optional status text. Because the text defaults to null, an
    /// invocation may omit it, so handlers must accept a null status. A handler that divides
    /// current by total must handle a total of 0.
    /// </summary>
    public delegate void StatusChangedEventHandler(
        object sender, long current, long total, string status = null);

    /// <summary>
    /// Receives only the Stretch item, with no sender.
    /// </summary>
    public delegate void StretchReceivedEventHandler(
        Stretch stretch);

    /// <summary>
    /// Strings and system status have only Received handlers, with no plain or plural forms.
    /// </summary>
    public delegate void StringReceivedEventHandler(
        object sender, StringReceivedEventArgs e);

    public delegate void SystemStatusReceivedEventHandler(
        object sender, SystemStatusReceivedEventArgs e);

    public delegate void TelegramEventHandler(
        object sender, TelegramEventArgs e);

    public delegate void TelegramReceivedEventHandler(
        object sender, TelegramReceivedEventArgs e);

    public delegate void TelegramsEventHandler(
        object sender, TelegramsEventArgs e);

    public delegate void TelegramsReceivedEventHandler(
        object sender, TelegramsReceivedEventArgs e);

    public delegate void UserEventHandler(object sender, UserEventArgs e);

    public delegate void UserReceivedEventHandler(
        object sender, UserReceivedEventArgs e);

    public delegate void UsersEventHandler(object sender, UsersEventArgs e);

    public delegate void UsersReceivedEventHandler(
        object sender, UsersReceivedEventArgs e);
}
