/*
 * Holds a Modbus meter's descriptive fields and up to four register mappings: energy and power,
 * each for usage and production. Each mapping is a register, length, multiplier and data type,
 * written together by its Set method because the setters are protected. Its Has property reports
 * the mapping usable only when all four hold valid values. The constructor strips spaces from the
 * name.
 */
namespace Valnelix.ExternalDevices.Protocols.ModBus
{
    using System;
    using Valnelix.IO.Ports;

    public class ModBusSettings : MeterSettings
    {
        #region Properties

        public string Guid { get; set; }
        
        public bool ReadOnly { get; set; }

        public string CurrentName { get; set; }

        public string Name { get; set; }

        public string Brand { get; set; }

        public string Model { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// Register, length, multiplier and type only mean something together; derived classes may
        /// set them one by one, but outside code can set them only through the Set methods.
        /// </summary>
        public UInt16 EnergyUsageRegister { get; protected set; }

        public UInt16 EnergyUsageLength { get; protected set; }

        public Double EnergyUsageMultiplier { get; protected set; }

        public Type EnergyUsageDataType { get; protected set; }

        public Boolean HasEnergyUsage
        {
            // Register 0 counts as unset, so a mapping at address 0 reports false, as does a zero
            // or negative multiplier or a null type; for example SetEnergyUsage(0, 2, 0.01,
            // typeof(UInt32)) gives false.
            get { return EnergyUsageRegister > 0 && EnergyUsageLength > 0 && EnergyUsageMultiplier > 0 && EnergyUsageDataType != null; }
        }

        public UInt16 PowerUsageRegister { get; protected set; }

        public UInt16 PowerUsageLength { get; protected set; }

        public Double PowerUsageMultiplier { get; protected set; }

        public Type PowerUsageDataType { get; protected set; }

        public Boolean HasPowerUsage
        {
            get { return PowerUsageRegister > 0 && PowerUsageLength > 0 && PowerUsageMultiplier > 0 && PowerUsageDataType != null; }
        }


        public UInt16 EnergyProductionRegister { get; protected set; }

        public UInt16 EnergyProductionLength { get; protected set; }

        public Double EnergyProductionMultiplier { get; protected set; }

        public Type EnergyProductionDataType { get; protected set; }

        public Boolean HasEnergyProduction
        {
            get { return EnergyProductionRegister > 0 && EnergyProductionLength > 0 && EnergyProductionMultiplier > 0 && EnergyProductionDataType != null; }
        }

        public UInt16 PowerProductionRegister { get; protected set; }

        public UInt16 PowerProductionLength { get; protected set; }

        public Double PowerProductionMultiplier { get; protected set; }

        public Type PowerProductionDataType { get; protected set; }

        public Boolean HasPowerProduction
        {
            get { return PowerProductionRegister > 0 && PowerProductionLength > 0 && PowerProductionMultiplier > 0 && PowerProductionDataType != null; }
        }

        #endregion

        public ModBusSettings(String name)
        {
            // Only the space character is removed, so "Main Meter" becomes "MainMeter" while tabs
            // stay; a null name leaves Name null.
            if (name != null) Name = name.Replace(" ", "");
        }

        #region Methods

        /// <summary>
        /// Nothing is checked here; passing a zero length or multiplier disables the mapping
        /// through HasEnergyUsage instead of throwing.
        /// </summary>
        public void SetEnergyUsage(UInt16 register, UInt16 length, Double multiplier, Type type)
        {
            EnergyUsageRegister = register;
            EnergyUsageLength = length;
            EnergyUsageMultiplier = multiplier;
            EnergyUsageDataType = type;
        }

        public void SetPowerUsage(UInt16 register, UInt16 length, Double multiplier, Type type)
        {
            PowerUsageRegister = register;
            PowerUsageLength = length;
            PowerUsageMultiplier = multiplier;
            PowerUsageDataType = type;
        }

        public void SetEnergyProduction(UInt16 register, UInt16 length, Double multiplier, Type type)
        {
            EnergyProductionRegister = register;
            EnergyProductionLength = length;
            EnergyProductionMultiplier = multiplier;
            EnergyProductionDataType = type;
        }

        /// <summary>
        /// Passing zeros and a null type clears the mapping, which makes HasPowerProduction false.
        /// </summary>
        public void SetPowerProduction(UInt16 register, UInt16 length, Double multiplier, Type type)
        {
            PowerProductionRegister = register;
            PowerProductionLength = length;
            PowerProductionMultiplier = multiplier;
            PowerProductionDataType = type;
        }
        #endregion
    }
}
