/*
 * Defines the enums for values exchanged as XML text, such as appliance and location kinds, meter
 * units, log kinds, relay and tariff settings and upgrade states. For each member marked with
 * XmlEnum, XmlSerializer writes and reads that attribute's text instead of the member name. That
 * makes the attribute text the wire contract: a C# name can change, but its text cannot. No member
 * sets an explicit number, so each enum numbers its members from 0 in declaration order, and the
 * first member is the value of any field never assigned. ModuleType is the only enum here with
 * neither Serializable nor XmlEnum attributes.
 */
namespace Valnelix.Rest.Core
{
    using System;

    /// <summary>
    /// Each member pairs an XmlEnum text, used on the wire, with a Description for display, and the
    /// two often differ; for example, CoffeeMaker is written as coffee_maker but shown as Coffee
    /// Maker. Inserting a member anywhere but the end shifts the number of every later member,
    /// which matters wherever the integer value rather than the text is stored or compared.
    /// </summary>
    [Serializable]
    public enum ApplianceType
    {
        /// <summary>
        /// Misc is declared first, so it has value 0 and is the default of an unset ApplianceType.
        /// Its text zz_misc still sorts after every other text of this enum in an ordinal
        /// comparison.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("zz_misc")]
        [System.ComponentModel.Description("Miscellaneous")]
        Misc,

        [System.Xml.Serialization.XmlEnum("airconditioner")]
        [System.ComponentModel.Description("Airconditioner")]
        Airconditioner,

        [System.Xml.Serialization.XmlEnum("amplifier")]
        [System.ComponentModel.Description("Amplifier")]
        Amplifier,

        [System.Xml.Serialization.XmlEnum("charger")]
        [System.ComponentModel.Description("Charger")]
        Charger,

        [System.Xml.Serialization.XmlEnum("coffee_maker")]
        [System.ComponentModel.Description("Coffee Maker")]
        CoffeeMaker,

        /// <summary>
        /// Compound kinds put the general word first in both the text and the name, as
        /// computer_desktop and ComputerDesktop, and a text is matched whole, so computer alone
        /// maps to no member.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("computer_desktop")]
        [System.ComponentModel.Description("Desktop Computer")]
        ComputerDesktop,

        [System.Xml.Serialization.XmlEnum("computer_notebook")]
        [System.ComponentModel.Description("Notebook Computer")]
        ComputerNotebook,

        [System.Xml.Serialization.XmlEnum("cooler_water")]
        [System.ComponentModel.Description("Water Cooler")]
        CoolerWater,

        [System.Xml.Serialization.XmlEnum("deepfryer")]
        [System.ComponentModel.Description("Deepfryer")]
        Deepfryer,

        [System.Xml.Serialization.XmlEnum("dishwasher")]
        [System.ComponentModel.Description("Dishwasher")]
        Dishwasher,

        [System.Xml.Serialization.XmlEnum("dryer")]
        [System.ComponentModel.Description("Dryer")]
        Dryer,

        [System.Xml.Serialization.XmlEnum("electricfan")]
        [System.ComponentModel.Description("Electric fan")]
        Electricfan,

        [System.Xml.Serialization.XmlEnum("fax")]
        [System.ComponentModel.Description("Fax")]
        Fax,

        [System.Xml.Serialization.XmlEnum("foodprocessor")]
        [System.ComponentModel.Description("Foodprocessor")]
        Foodprocessor,

        [System.Xml.Serialization.XmlEnum("freezer")]
        [System.ComponentModel.Description("Freezer")]
        Freezer,

        [System.Xml.Serialization.XmlEnum("game_console")]
        [System.ComponentModel.Description("Game Console")]
        GameConsole,

        [System.Xml.Serialization.XmlEnum("heater_central")]
        [System.ComponentModel.Description("Central Heater")]
        HeaterCentral,

        [System.Xml.Serialization.XmlEnum("heater_electric")]
        [System.ComponentModel.Description("Electric Heater")]
        HeaterElectric,

        [System.Xml.Serialization.XmlEnum("hometheater")]
        [System.ComponentModel.Description("Home Theater")]
        Hometheater,

        [System.Xml.Serialization.XmlEnum("lamp")]
        [System.ComponentModel.Description("Lamp")]
        Lamp,

        [System.Xml.Serialization.XmlEnum("lightning")]
        [System.ComponentModel.Description("Lightning")]
        Lighting,

        [System.Xml.Serialization.XmlEnum("machine_vending")]
        [System.ComponentModel.Description("Vending Machine")]
        MachineVending,

        [System.Xml.Serialization.XmlEnum("monitor")]
        [System.ComponentModel.Description("Monitor")]
        Monitor,

        [System.Xml.Serialization.XmlEnum("multifunctional")]
        [System.ComponentModel.Description("Multifunctional")]
        Multifunctional,

        [System.Xml.Serialization.XmlEnum("oven")]
        [System.ComponentModel.Description("Oven")]
        Oven,

        [System.Xml.Serialization.XmlEnum("over_microwave")]
        [System.ComponentModel.Description("Microwave Oven")]
        OvenMicrowave,

        [System.Xml.Serialization.XmlEnum("player_disk")]
        [System.ComponentModel.Description("Disc Player")]
        PlayerDisc,

        [System.Xml.Serialization.XmlEnum("printer")]
        [System.ComponentModel.Description("Printer")]
        Printer,

        [System.Xml.Serialization.XmlEnum("projector")]
        [System.ComponentModel.Description("Projector")]
        Projector,

        [System.Xml.Serialization.XmlEnum("pump_heater")]
        [System.ComponentModel.Description("Heater Pump")]
        PumpHeater,

        /// <summary>
        /// Pwcentral is shown as Central Meter, so the display text can't be built from the member
        /// name or its XML text; display code has to read the Description itself.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("pwcentral")]
        [System.ComponentModel.Description("Central Meter")]
        Pwcentral,

        [System.Xml.Serialization.XmlEnum("radio")]
        [System.ComponentModel.Description("Radio")]
        Radio,

        [System.Xml.Serialization.XmlEnum("refrigerator")]
        [System.ComponentModel.Description("Refrigerator")]
        Refrigerator,

        [System.Xml.Serialization.XmlEnum("router")]
        [System.ComponentModel.Description("Router")]
        Router,

        [System.Xml.Serialization.XmlEnum("satelitedish")]
        [System.ComponentModel.Description("Satellite Dish")]
        Satellitedish,

        [System.Xml.Serialization.XmlEnum("scanner_pc")]
        [System.ComponentModel.Description("PC Scanner")]
        ScannerPc,

        /// <summary>
        /// Settop is written settop but shown as SetTop Box, so text and display differ in case and
        /// length.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("settop")]
        [System.ComponentModel.Description("SetTop Box")]
        Settop,

        [System.Xml.Serialization.XmlEnum("solarpanel")]
        [System.ComponentModel.Description("Solar Panel")]
        Solarpanel,

        [System.Xml.Serialization.XmlEnum("speakers")]
        [System.ComponentModel.Description("Speakers")]
        Speakers,

        [System.Xml.Serialization.XmlEnum("tanningbed")]
        [System.ComponentModel.Description("Tanningbed")]
        Tanningbed,

        [System.Xml.Serialization.XmlEnum("telephone")]
        [System.ComponentModel.Description("Telephone")]
        Telephone,

        [System.Xml.Serialization.XmlEnum("toaster")]
        [System.ComponentModel.Description("Toaster")]
        Toaster,

        [System.Xml.Serialization.XmlEnum("turbine_wind")]
        [System.ComponentModel.Description("Wind Turbine")]
        TurbineWind,

        /// <summary>
        /// Tv is written tv and shown as Television; a lookup by display text would not find the
        /// XML text.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("tv")]
        [System.ComponentModel.Description("Television")]
        Tv,

        [System.Xml.Serialization.XmlEnum("vcr")]
        [System.ComponentModel.Description("VCR")]
        Vcr,

        [System.Xml.Serialization.XmlEnum("ventilation")]
        [System.ComponentModel.Description("Ventilation")]
        Ventilation,

        [System.Xml.Serialization.XmlEnum("washingmachine")]
        [System.ComponentModel.Description("Washing Machine")]
        Washingmachine,

        [System.Xml.Serialization.XmlEnum("water_bed")]
        [System.ComponentModel.Description("Water Bed")]
        WaterBed,

        [System.Xml.Serialization.XmlEnum("water_heater_vessel")]
        [System.ComponentModel.Description("Water Heater Vessel")]
        WateHHeaterVessel,

        /// <summary>
        /// Watercooker is the last member, so kinds appended after it leave every existing number
        /// unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("watercooker")]
        [System.ComponentModel.Description("Watercooker")]
        Watercooker
    }

    /// <summary>
    /// A rate's number exists only in its XmlEnum text. The enum values run 0, 1, 2 in declaration
    /// order, so Baud300 is 2 and Baud19200 is 7, and casting a member to int does not give its
    /// rate.
    /// </summary>
    [Serializable]
    public enum BaudRate
    {
        /// <summary>
        /// NotSet maps to the empty text, so an empty value reads back as NotSet and NotSet is
        /// written as empty; being first, it is also the default of an unset field.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("")]
        NotSet,

        /// <summary>
        /// Auto and NotSet are the only members whose text is not a number, so code that parses the
        /// text as an integer has to test for them first.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("auto")]
        Auto,

        [System.Xml.Serialization.XmlEnum("300")]
        Baud300,

        [System.Xml.Serialization.XmlEnum("600")]
        Baud600,

        [System.Xml.Serialization.XmlEnum("1200")]
        Baud1200,

        [System.Xml.Serialization.XmlEnum("4800")]
        Baud4800,

        [System.Xml.Serialization.XmlEnum("9600")]
        Baud9600,

        [System.Xml.Serialization.XmlEnum("19200")]
        Baud19200
    }

    /// <summary>
    /// Each text is the member name in lower case; for example, S02x2 is written s02x2. NotSet is
    /// 0, maps to the empty text and is the default.
    /// </summary>
    [Serializable]
    public enum DeviceMode
    {
        [System.Xml.Serialization.XmlEnum("")]
        NotSet,

        [System.Xml.Serialization.XmlEnum("p0")]
        P0,

        [System.Xml.Serialization.XmlEnum("p1")]
        P1,

        [System.Xml.Serialization.XmlEnum("s0")]
        S0,

        [System.Xml.Serialization.XmlEnum("s01")]
        S01,

        [System.Xml.Serialization.XmlEnum("s03")]
        S03,

        [System.Xml.Serialization.XmlEnum("s02x2")]
        S02x2,

        [System.Xml.Serialization.XmlEnum("s04")]
        S04,
    }

    /// <summary>
    /// On, Off and Standby map to on, off and standby, while NotSet is both the default and the
    /// empty text.
    /// </summary>
    [Serializable]
    public enum EdgeType
    {
        [System.Xml.Serialization.XmlEnum("")]
        NotSet,

        [System.Xml.Serialization.XmlEnum("on")]
        On,

        [System.Xml.Serialization.XmlEnum("off")]
        Off,

        [System.Xml.Serialization.XmlEnum("standby")]
        Standby
    }

    /// <summary>
    /// FeatureType has no NotSet member, so its default value is RealTimeClock. A field never
    /// assigned reads as RealTimeClock and is written as rtc, which can't be told apart from a real
    /// rtc value.
    /// </summary>
    [Serializable]
    public enum FeatureType
    {
        [System.Xml.Serialization.XmlEnum("rtc")]
        RealTimeClock,

        /// <summary>
        /// P1Cable is declared before P0Cable, so P1Cable is 1 and P0Cable is 2. The texts p1 and
        /// p0 also appear in DeviceMode, but each enum parses only its own set.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("p1")]
        P1Cable,

        [System.Xml.Serialization.XmlEnum("p0")]
        P0Cable,

        /// <summary>
        /// The texts carry the line count, s0x1 and s0x3, so another count needs both a new member
        /// and a new text.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("s0x1")]
        S0PulseCounter1Line,

        [System.Xml.Serialization.XmlEnum("s0x3")]
        S0PulseCounter3Lines,

        [System.Xml.Serialization.XmlEnum("pwzb")]
        ValnelixZigbee,

        [System.Xml.Serialization.XmlEnum("lgzb")]
        LegrandZigbee
    }

    /// <summary>
    /// Misc uses the same zz_misc text as ApplianceType.Misc and LocationType.Misc and is likewise
    /// first, so it is the default.
    /// </summary>
    [Serializable]
    public enum GroupType
    {
        [System.Xml.Serialization.XmlEnum("zz_misc")]
        Misc,

        [System.Xml.Serialization.XmlEnum("switching")]
        Switching,

        [System.Xml.Serialization.XmlEnum("report")]
        Report,

        [System.Xml.Serialization.XmlEnum("application")]
        Application,

        [System.Xml.Serialization.XmlEnum("system")]
        System
    }

    /// <summary>
    /// Room kinds sit in one flat list with larger units such as Floor, Wing, Building and Site,
    /// and with System and Submeter; nothing in the type orders them by size. Misc is first and is
    /// the default.
    /// </summary>
    [Serializable]
    public enum LocationType
    {
        [System.Xml.Serialization.XmlEnum("zz_misc")]
        Misc,

        [System.Xml.Serialization.XmlEnum("bathroom")]
        Bathroom,

        [System.Xml.Serialization.XmlEnum("bedroom")]
        Bedroom,

        [System.Xml.Serialization.XmlEnum("cellar")]
        Cellar,

        [System.Xml.Serialization.XmlEnum("garage")]
        Garage,

        [System.Xml.Serialization.XmlEnum("garden")]
        Garden,

        [System.Xml.Serialization.XmlEnum("guestroom")]
        Guestroom,

        [System.Xml.Serialization.XmlEnum("hallway")]
        Hallway,

        [System.Xml.Serialization.XmlEnum("kitchen")]
        Kitchen,

        [System.Xml.Serialization.XmlEnum("livingroom")]
        Livingroom,

        [System.Xml.Serialization.XmlEnum("office")]
        Office,

        [System.Xml.Serialization.XmlEnum("toilet")]
        Toilet,

        [System.Xml.Serialization.XmlEnum("system")]
        System,

        [System.Xml.Serialization.XmlEnum("submeter")]
        Submeter,

        [System.Xml.Serialization.XmlEnum("floor")]
        Floor,

        [System.Xml.Serialization.XmlEnum("wing")]
        Wing,

        [System.Xml.Serialization.XmlEnum("building")]
        Building,

        [System.Xml.Serialization.XmlEnum("site")]
        Site,

        /// <summary>
        /// SmileP1 is written smile_p1; zz_misc and smile_p1 are the only texts of this enum with
        /// an underscore.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("smile_p1")]
        SmileP1
    }

    /// <summary>
    /// NotSet, with the empty text, is the default; only Consumed and Produced carry a direction.
    /// </summary>
    [Serializable]
    public enum LogDirection
    {
        [System.Xml.Serialization.XmlEnum("")]
        NotSet,

        [System.Xml.Serialization.XmlEnum("consumed")]
        Consumed,

        [System.Xml.Serialization.XmlEnum("produced")]
        Produced
    }

    /// <summary>
    /// Each resource has a plain member plus consumed and produced variants, each with its own
    /// text; for example, Gas, GasConsumed and GasProduced map to gas, gas_consumed and
    /// gas_produced. They are distinct values, so comparing with Gas does not match GasConsumed.
    /// </summary>
    [Serializable]
    public enum LogType
    {
        [System.Xml.Serialization.XmlEnum("")]
        NotSet,

        [System.Xml.Serialization.XmlEnum("electricity")]
        Electricity,

        [System.Xml.Serialization.XmlEnum("electricity_consumed")]
        ElectricityConsumed,

        [System.Xml.Serialization.XmlEnum("electricity_produced")]
        ElectricityProduced,

        [System.Xml.Serialization.XmlEnum("gas")]
        Gas,

        [System.Xml.Serialization.XmlEnum("gas_consumed")]
        GasConsumed,

        [System.Xml.Serialization.XmlEnum("gas_produced")]
        GasProduced,

        [System.Xml.Serialization.XmlEnum("water")]
        Water,

        [System.Xml.Serialization.XmlEnum("water_consumed")]
        WaterConsumed,

        [System.Xml.Serialization.XmlEnum("water_produced")]
        WaterProduced,

        [System.Xml.Serialization.XmlEnum("heating")]
        Heating,

        [System.Xml.Serialization.XmlEnum("cooling")]
        Cooling,

        [System.Xml.Serialization.XmlEnum("temperature")]
        Temperature,

        [System.Xml.Serialization.XmlEnum("humidity")]
        Humidity,

        [System.Xml.Serialization.XmlEnum("motion")]
        Motion,

        [System.Xml.Serialization.XmlEnum("occupancy")]
        Occupancy,

        [System.Xml.Serialization.XmlEnum("incidence")]
        Incidence,

        /// <summary>
        /// Button, trigger and relay kinds follow the metered and sensor kinds in the same enum, so
        /// all of them share one number range that starts at NotSet, which is 0.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("button_bottom_left")]
        ButtonBottomLeft,

        [System.Xml.Serialization.XmlEnum("button_bottom_right")]
        ButtonBottomRight,

        [System.Xml.Serialization.XmlEnum("button_top_left")]
        ButtonTopLeft,

        [System.Xml.Serialization.XmlEnum("button_top_right")]
        ButtonTopRight,

        [System.Xml.Serialization.XmlEnum("motion_trigger")]
        MotionTrigger,

        [System.Xml.Serialization.XmlEnum("thermo_trigger")]
        ThermoTrigger,

        [System.Xml.Serialization.XmlEnum("hygro_trigger")]
        HygroTrigger,

        [System.Xml.Serialization.XmlEnum("relay")]
        Relay
    }

    /// <summary>
    /// XmlEnum holds the unit as written in XML and Description holds the display text. The two are
    /// equal except for NotSet, which is written empty but shown as &lt;not set&gt;, and Celcius,
    /// which is written C but shown with a degree sign.
    /// </summary>
    [Serializable]
    public enum LogUnit
    {
        [System.Xml.Serialization.XmlEnum("")]
        [System.ComponentModel.Description("<not set>")]
        NotSet,

        [System.Xml.Serialization.XmlEnum("W")]
        [System.ComponentModel.Description("W")]
        Watts,

        /// <summary>
        /// Texts differ only by case and prefix, as in W, Wh and kWh, and XmlSerializer matches
        /// enum text exactly, so kwh would not parse.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("Wh")]
        [System.ComponentModel.Description("Wh")]
        WattsPerHour,

        [System.Xml.Serialization.XmlEnum("kWh")]
        [System.ComponentModel.Description("kWh")]
        KiloWattsPerHour,

        [System.Xml.Serialization.XmlEnum("m3")]
        [System.ComponentModel.Description("m3")]
        CubicMeter,

        [System.Xml.Serialization.XmlEnum("m3/s")]
        [System.ComponentModel.Description("m3/s")]
        CubicMeterPerSecond,

        [System.Xml.Serialization.XmlEnum("Pa")]
        [System.ComponentModel.Description("Pa")]
        Pascal,

        [System.Xml.Serialization.XmlEnum("C")]
        [System.ComponentModel.Description("°C")]
        Celcius,

        [System.Xml.Serialization.XmlEnum("J")]
        [System.ComponentModel.Description("J")]
        Joule,

        [System.Xml.Serialization.XmlEnum("GJ")]
        [System.ComponentModel.Description("GJ")]
        GigaJoule,

        [System.Xml.Serialization.XmlEnum("RH")]
        [System.ComponentModel.Description("RH")]
        RelativeHumidity,
    }

    // ReSharper disable InconsistentNaming
    public enum ModuleType
    {
        /// <summary>
        /// ModuleType has no XmlEnum attributes, so XmlSerializer and ToString both use the member
        /// names as text, and renaming a member changes its written form. CircleTypeB is first and
        /// is therefore the default, so an unset field reads as CircleTypeB, not Unknown.
        /// </summary>
        CircleTypeB,

        CirclePlusTypeB,

        CircleTypeE,

        CirclePlusTypeE,

        CircleTypeF,

        CirclePlusTypeF,

        CircleTypeG,

        CirclePlusTypeG,

        /// <summary>
        /// Battery and powered variants are separate members, such as ScanBattery and ScanPowered,
        /// just as each type letter B, E, F and G has both a Circle and a CirclePlus member.
        /// </summary>
        ScanBattery,

        ScanPowered,

        SenseBattery,

        SensePowered,

        Stealth,

        StealthPlus,

        StealthM,

        StealthPlusM,

        Stick,

        SwitchBattery,

        SwitchPowered,

        Celcius,

        See,

        So,

        /// <summary>
        /// Unknown is the last member and has the highest value; adding members before it renumbers
        /// Unknown, while adding them after it does not.
        /// </summary>
        Unknown
    }
    // ReSharper restore InconsistentNaming

    [Serializable]
    public enum NetworkProtocol
    {
        /// <summary>
        /// Dhcp is first, so an unset field reads as Dhcp and is written as dhcp.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("dhcp")]
        Dhcp,

        [System.Xml.Serialization.XmlEnum("static")]
        Static
    }

    /// <summary>
    /// Members are written as two-letter upper-case codes; for example, SleepingSwitch is written
    /// SS. Matching is exact, so ss would not parse. MasterController is first and is the default.
    /// </summary>
    [Serializable]
    public enum ValnelixVendorModel
    {
        [System.Xml.Serialization.XmlEnum("MC")]
        MasterController,

        [System.Xml.Serialization.XmlEnum("NC")]
        NetworkCoordinator,

        [System.Xml.Serialization.XmlEnum("NR")]
        NetworkRouter,

        [System.Xml.Serialization.XmlEnum("SR")]
        SwitchRouter,

        [System.Xml.Serialization.XmlEnum("SS")]
        SleepingSwitch,

        [System.Xml.Serialization.XmlEnum("SE")]
        Sense,

        [System.Xml.Serialization.XmlEnum("SC")]
        Scan,
    }

    /// <summary>
    /// Unknown is first, so an unset field reads as Unknown and is written as unknown rather than
    /// as an empty value.
    /// </summary>
    [Serializable]
    public enum ProductType
    {
        [System.Xml.Serialization.XmlEnum("unknown")]
        Unknown,

        [System.Xml.Serialization.XmlEnum("smile")]
        Smile,

        [System.Xml.Serialization.XmlEnum("stretch")]
        Stretch
    }

    /// <summary>
    /// There is no neutral member, so the default of an unset field is Single.
    /// </summary>
    [Serializable]
    public enum RelayDelegationStrategy
    {
        [System.Xml.Serialization.XmlEnum("single")]
        Single,

        [System.Xml.Serialization.XmlEnum("broadcast")]
        Broadcast
    }

    /// <summary>
    /// NotSet maps to the empty text and is the default; unlike EdgeType, there is no standby
    /// member.
    /// </summary>
    [Serializable]
    public enum RelayState
    {
        [System.Xml.Serialization.XmlEnum("")]
        NotSet,

        [System.Xml.Serialization.XmlEnum("on")]
        On,

        [System.Xml.Serialization.XmlEnum("off")]
        Off,
    }

    /// <summary>
    /// Off is first, so an unset field means off and is written as off.
    /// </summary>
    [Serializable]
    public enum SensitivityType
    {
        [System.Xml.Serialization.XmlEnum("off")]
        Off,

        [System.Xml.Serialization.XmlEnum("medium")]
        Medium,

        [System.Xml.Serialization.XmlEnum("high")]
        High
    }

    /// <summary>
    /// The empty text maps to Unknown rather than to a NotSet member, so both an empty unit and an
    /// unset field read as Unknown.
    /// </summary>
    [Serializable]
    public enum SignalUnit
    {
        [System.Xml.Serialization.XmlEnum("")]
        Unknown,

        [System.Xml.Serialization.XmlEnum("dbm")]
        Dbm
    }

    /// <summary>
    /// NotSet (empty text) and None (none) are separate values, so a tariff written as none does
    /// not read as NotSet. The three nl_ texts are each a separate member.
    /// </summary>
    [Serializable]
    public enum TariffType
    {
        [System.Xml.Serialization.XmlEnum("")]
        NotSet,

        [System.Xml.Serialization.XmlEnum("none")]
        None,

        [System.Xml.Serialization.XmlEnum("nl_none")]
        NetherlandsNone,

        [System.Xml.Serialization.XmlEnum("nl_peak")]
        NetherlandsPeak,

        [System.Xml.Serialization.XmlEnum("nl_offpeak")]
        NetherlandsOffPeak,
    }

    /// <summary>
    /// Unavailable takes the empty text and value 0, so an empty state or an unset field reads as
    /// Unavailable rather than NoUpgrade.
    /// </summary>
    [Serializable]
    public enum UpgradeState
    {
        [System.Xml.Serialization.XmlEnum("")]
        Unavailable,

        [System.Xml.Serialization.XmlEnum("no_upgrade")]
        NoUpgrade,

        [System.Xml.Serialization.XmlEnum("published")]
        Published,

        [System.Xml.Serialization.XmlEnum("downloading")]
        Downloading,

        [System.Xml.Serialization.XmlEnum("downloaded")]
        Downloaded,

        [System.Xml.Serialization.XmlEnum("corrupt")]
        Corrupt,

        [System.Xml.Serialization.XmlEnum("installing")]
        Installing,

        [System.Xml.Serialization.XmlEnum("installed")]
        Installed
    }
}
