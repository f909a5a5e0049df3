/*
 * Holds the available Localization assets and looks one up by language.
 */
using UnityEngine;
using System.Collections.Generic;
using Galbetro.Helpers;

namespace Galbetro.Data.Assets
{
    public class LocalizationPack : ScriptableObject
    {
        public List<Localization> Localizations;

        /// <summary>
        /// A linear search that returns the first match, or null when no entry has that id, so
        /// callers must handle a missing language.
        /// </summary>
        public Localization GetByLocalizationId(Enums.Languages localizationId)
        {
            for(int i = 0; i < Localizations.Count; i++)
            {
                if(Localizations[i].LocalizationId == localizationId)
                    return Localizations[i];
            }

            return null;
        }
    }
}
