/*
 * Builds the picker's view of each UserGender once and keeps it in a static cache, so that every
 * picker gets the same instance for a gender and reference equality between them holds. The first
 * request creates the data, taking the name from the enum value and loading the icon from
 * Resources. Later requests return the cached object, and nothing in the code removes entries.
 */
using System.Collections.Generic;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Gender
{
    // What the gender picker shows of a gender; one instance a gender, so that pickers can compare them.
    public class GenderViewData
    {
        private const string IconPathPrefix = "Images/Icons/gender-";

        private static readonly Dictionary<UserGender, GenderViewData> cache = new Dictionary<UserGender, GenderViewData>();

        public UserGender Gender { get; private set; }

        public string Name { get; private set; }

        public Sprite Icon { get; private set; }

        private GenderViewData(UserGender gender)
        {
            Gender = gender;
            Name = gender.ToString();
            // The path ends with the lower-cased enum name after "gender-". When no sprite is
            // there, Icon is null.
            Icon = Resources.Load<Sprite>(IconPathPrefix + Name.ToLowerInvariant());
        }

        public static GenderViewData GetGenderViewData(UserGender gender)
        {
            GenderViewData data;
            if (!cache.TryGetValue(gender, out data))
            {
                data = new GenderViewData(gender);
                cache[gender] = data;
            }
            return data;
        }
    }
}
