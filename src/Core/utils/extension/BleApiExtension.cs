/*
 * Gives readable names to known Bluetooth service and characteristic Guids, and formats a Guid for
 * logs as its name followed by the Guid in brackets. Names come from one chain of equality checks
 * against the BleApi constants. Services are checked first, then characteristics, and the first
 * match returns. A Guid that matches nothing gets a fixed unknown name.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Extension
{
    public static class BleApiExtension
    {
        public static string ToLogString(this Guid guid)
        {
            // For example, an unmatched Guid logs as "Unknown Guid" followed by its standard
            // string form in brackets.
            return $"{guid.GetName()} [{guid}]";
        }
        
        /// <summary>
        /// Checks run in order and the first equal constant wins, so a Guid equal to more than one
        /// constant takes the earlier name.
        /// </summary>
        public static string GetName(this Guid guid)
        {
            // Standard-profile service Guids come first in the chain.
            if (guid.Equals(BleApi.Services.Battery))
                return "Battery Service";

            if (guid.Equals(BleApi.Services.CyclingPower))
                return "Cycling Power Service";
            
            if (guid.Equals(BleApi.Services.DeviceInfo))
                return "Device Info Service";
            
            if (guid.Equals(BleApi.Services.HeartRate))
                return "Heart Rate Service";
            
            if (guid.Equals(BleApi.Services.Csc))
                return "Cycling Speed and Cadence Service";
            
            if (guid.Equals(BleApi.Services.FitnessMachine))
                return "Fitness Machine Service";
            
            // Vendor services follow the standard ones.
            if (guid.Equals(BleApi.Services.CycleOps))
                return "CycleOps Service";
            
            // This service and the GEM firmware update characteristics further down differ only in
            // the last word of their names.
            if (guid.Equals(BleApi.Services.GemFwUpdate))
                return "GEM FW Update Service";
            
            if (guid.Equals(BleApi.Services.Wahoo3))
                return "Wahoo3 Service";
            
            if (guid.Equals(BleApi.Services.Wahoo6))
                return "Wahoo6 Service";
            
            if (guid.Equals(BleApi.Services.WahooB))
                return "WahooB Service";
            
            if (guid.Equals(BleApi.Services.GymConnect))
                return "GymConnect Service";

            if (guid.Equals(BleApi.Services.EliteTrainers))
                return "Elite Trainers Service";
            
            if (guid.Equals(BleApi.Services.TacxFec))
                return "Tacx FEC Service";
            
            if (guid.Equals(BleApi.Services.Rsc))
                return "Running Speed and Cadence Service";
            
            // Cable1 and Cable1530 share one name, so only the bracketed Guid in ToLogString tells
            // them apart.
            if (guid.Equals(BleApi.Services.Cable1))
                return "Cable Service"; 
            
            if (guid.Equals(BleApi.Services.Cable1530))
                return "Cable Service";
                                          
            // Characteristic Guids are reached only when no service constant matched.
            if (guid.Equals(BleApi.Characteristics.Hrm))
                return "Heart Rate Measurement Characteristic";

            if (guid.Equals(BleApi.Characteristics.BodySensorLocation))
                return "Body Sensor Location Characteristic";

            if (guid.Equals(BleApi.Characteristics.CscMeasurement))
                return "Cycling Speed and Cadence Measurement Characteristic";

            if (guid.Equals(BleApi.Characteristics.CscFeature))
                return "Cycling Speed and Cadence Feature Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.SensorLocation))
                return "Sensor Location Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.ScControlPoint))
                return "Speed and Cadence Control Point Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.CyclingPowerFeature))
                return "Cycling Power Feature Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.CyclingPowerControlPoint))
                return "Cycling Power Control Point Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.CyclingPowerMeasurement))
                return "Cycling Power Measurement Characteristic";

            if (guid.Equals(BleApi.Characteristics.CyclingPowerVector))
                return "Cycling Power Vector Characteristic";

            // The FTMS control point, feature, status and bike data characteristics are here; the
            // training status and range characteristics are at the end of the chain.
            if (guid.Equals(BleApi.Characteristics.FitnessMachineControlPoint))
                return "FTMS Control Point Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.FitnessMachineFeature))
                return "FTMS Feature Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.FitnessMachineStatus))
                return "FTMS Status Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.IndoorBikeData))
                return "FTMS Indoor Bike Data Characteristic";

            // Vendor control and system weight characteristics.
            if (guid.Equals(BleApi.Characteristics.CycleOpsControlPoint))
                return "CycleOps Control Point Characteristic";

            if (guid.Equals(BleApi.Characteristics.CycleOpsFtmsSystemWeight))
                return "CycleOps FTMS System Weight Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.WahooControlPoint))
                return "Wahoo Control Point (Power Service Extension) Characteristic";

            // Elite characteristics, including the system weight one that the Elite service looks
            // for during discovery.
            if (guid.Equals(BleApi.Characteristics.EliteBreak))
                return "Elite Break Characteristic";

            if (guid.Equals(BleApi.Characteristics.EliteSystemWeight))
                return "Elite System Weight Characteristic";

            if (guid.Equals(BleApi.Characteristics.EliteOutOfRange))
                return "Elite Out of Range Characteristic";

            if (guid.Equals(BleApi.Characteristics.EliteTrainerCapabilities))
                return "Elite Trainer Capabilities Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.TacxFecRead))
                return "Tacx FEC Read Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.TacxFecWrite))
                return "Tacx FEC Write Characteristic";
                
            // Battery and device information characteristics.
            if (guid.Equals(BleApi.Characteristics.BatteryLevel))
                return "Battery Level Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.FirmwareRevision))
                return "Firmware Revision Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.HardwareRevision))
                return "Hardware Revision Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.ModelNumber))
                return "Model Number Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.SerialNumber))
                return "Serial Number Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.SoftwareRevision))
                return "Software Revision Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.ManufactureNameString))
                return "Manufacture Name String Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.PnPId))
                return "PnP ID Characteristic";
                
            // GemFwUpdate and GemFwUpdate4 share one name.
            if (guid.Equals(BleApi.Characteristics.GemFwUpdate))
                return "GEM FW Update Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.GemFwUpdate4))
                return "GEM FW Update Characteristic";
            
            // Wahoo characteristics, checked one by one like the rest.
            if (guid.Equals(BleApi.Characteristics.WahooA))
                return "Wahoo A Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.Wahoo23))
                return "Wahoo 23 Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.Wahoo37))
                return "Wahoo 37 Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.WahooFitnessType))
                return "Wahoo Fitness Type Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.WahooFitnessState))
                return "Wahoo Fitness State Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.WahooFitnessStateName))
                return "Wahoo Fitness State Name Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.WahooFitnessMeasurement))
                return "Wahoo Fitness Measurement Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.WahooFitnessWorkoutProgramName))
                return "Wahoo Fitness Workout Program Name Characteristic";
            
            if (guid.Equals(BleApi.Characteristics.WahooFitnessSensorMeasurementInput))
                return "Wahoo Fitness Sensor Measurement Input Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.FitnessMachineTrainingStatus))
                return "FTMS Training Status Characteristic";
                
            if (guid.Equals(BleApi.Characteristics.FitnessMachineSupportedResistanceLevelRange))
                return "FTMS Supported Resistance Level Range Characteristic";
                
            // Last check in the chain; anything not matched by now gets the unknown name.
            if (guid.Equals(BleApi.Characteristics.FitnessMachineSupportedPowerRange))
                return "FTMS Supported Power Range Characteristic";
            
            // default
            return "Unknown Guid";
        }
    }
  
}
