/*
 * Groups satellites into named categories and categories into named sections, each starting with
 * an empty list. A category's Title comes from Localization using localizedName.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.Sky
{
    public class SatellitesCategory
    {
        public string name;
        public string localizedName;

        public List<Satellite> satellites;

        public SatellitesCategory(string name, string localizedName)
        {
            this.name = name;
            this.localizedName = localizedName;
            
            satellites = new List<Satellite>();
        }

        public string Title
        {
            get
            {
                return Localization.Localize(this.localizedName, "name");
            }
        }

        /// <summary>
        /// Compares only the names and returns false for null. This overload does not replace
        /// object.Equals, so default equality does not use it.
        /// </summary>
        public bool Equals(SatellitesCategory category)
        {
            if (category == null) return false;
            return this.name.Equals(category.name);
        }
    }
    
    public class SatellitesSection
    {
        public string name;
        
        public List<SatellitesCategory> categories;

        public SatellitesSection(string name)
        {
            this.name = name;
            categories = new List<SatellitesCategory>();
        }
    }
}
