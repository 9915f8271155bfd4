/*
 * Holds one jersey entry and derives per-gender values from it: an availability bitmask test, plus
 * an image URL and a cache key with a male or female suffix.
 */
using Sydenor.Backend.User;

namespace Sydenor.Backend.AR
{
    public class ARJerseyData
    {
        public int Id;
        public string Url;
        public string Name;
        public bool Career;
        public int CareerLevel;
        public bool Locked;
        public int GenderMask;
        
        public bool IsAvaiableForGender(UserGender gender)
        {
            // Bit n of GenderMask enables gender value n; e.g. mask 3 allows values 0 and 1.
            return (GenderMask & (1 << (int) gender)) > 0;
        }
        
        public string GetGenderUrl(UserGender gender)
        {
            // Gender value 0 maps to "male" and any other value to "female".
            return Url + "_" + (gender == 0 ? "male" : "female") + ".png";
        }

        public string GetGenderKey(UserGender gender)
        {
            return $"{Id}_{(gender == 0 ? "male" : "female")}";
        }
    }
}
