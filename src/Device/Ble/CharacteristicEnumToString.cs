/*
 * Turns the two sensor-location enums into user-facing text by looking up one localization key per
 * enum value in I18n.Settings.
 */
using Sydenor.Backend.Device.Ble.HeartRate;

namespace Sydenor.Backend.Device.Ble
{
    public static class CharacteristicEnumToString
    {
        /// <summary>
        /// Seventeen listed values each have their own key. Any other value returns the literal
        /// "Unknown", which bypasses localization.
        /// </summary>
        public static string ToString(SensorLocation type)
        {
            switch (type)
            {
                case SensorLocation.Other: return I18n.Settings.Get("enumSensorLocationOther");
                case SensorLocation.TopOfShoe: return I18n.Settings.Get("enumSensorLocationTopOfShoe");
                case SensorLocation.InShoe: return I18n.Settings.Get("enumSensorLocationInshoe");
                case SensorLocation.Hip: return I18n.Settings.Get("enumSensorLocationHip");
                case SensorLocation.FrontWheel: return I18n.Settings.Get("enumSensorLocationFrontWheel");
                case SensorLocation.LeftCrank: return I18n.Settings.Get("enumSensorLocationLeftCrank");
                case SensorLocation.RightCrank: return I18n.Settings.Get("enumSensorLocationRightCrank");
                case SensorLocation.LeftPedal: return I18n.Settings.Get("enumSensorLocationLeftPedal");
                case SensorLocation.RightPedal: return I18n.Settings.Get("enumSensorLocationRightPedal");
                case SensorLocation.FrontHub: return I18n.Settings.Get("enumSensorLocationFrontHub");
                case SensorLocation.RearDropout: return I18n.Settings.Get("enumSensorLocationRearDropout");
                case SensorLocation.Chainstay: return I18n.Settings.Get("enumSensorLocationChainstay");
                case SensorLocation.RearWheel: return I18n.Settings.Get("enumSensorLocationRearWheel");
                case SensorLocation.RearHub: return I18n.Settings.Get("enumSensorLocationRearHub");
                case SensorLocation.Chest: return I18n.Settings.Get("enumSensorLocationChest");
                case SensorLocation.Spider: return I18n.Settings.Get("enumSensorLocationSpider");
                case SensorLocation.ChainRing: return I18n.Settings.Get("enumSensorLocationChainRing");
                // This fallback also catches numeric values with no named member, such as an
                // out-of-range number cast to the enum.
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Same pattern for the body-sensor-location enum: seven values map to keys, and anything
        /// else returns the unlocalized "Unknown".
        /// </summary>
        public static string ToString(BodySensorLocation type)
        {
            switch (type)
            {
                case BodySensorLocation.Other: return I18n.Settings.Get("enumBodySensorLocationOther");
                case BodySensorLocation.Chest: return I18n.Settings.Get("enumBodySensorLocationChest");
                case BodySensorLocation.Wrist: return I18n.Settings.Get("enumBodySensorLocationWrist");
                case BodySensorLocation.Finger: return I18n.Settings.Get("enumBodySensorLocationFinger");
                case BodySensorLocation.Hand: return I18n.Settings.Get("enumBodySensorLocationHand");
                case BodySensorLocation.EarLobe: return I18n.Settings.Get("enumBodySensorLocationEarLobe");
                case BodySensorLocation.Foot: return I18n.Settings.Get("enumBodySensorLocationFoot");
                default: return "Unknown";
            }
        }
    }
}
