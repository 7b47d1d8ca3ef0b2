/*
 * Holds one dependency record as six properties that Newtonsoft.Json reads and writes under fixed
 * camel-case keys. Each setter stores the value in its backing field and then calls
 * OnPropertyChanged, which it inherits from NotifyChangedProperty. The class has no logic of its
 * own, so any rule about which ids or values are valid lives outside it.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class DependencyDetail: NotifyChangedProperty
    {
        #region Private Variables

        private int _dependencyId;
        private int _dependencyTableId;
        private int _dependencyTypeId;
        private string _dependencyTypeName;
        private int _dependencyValue;
        private string _dependencyValueDescription;

        #endregion Private Variables

        #region Public Properties

        /// <summary>
        /// Every setter notifies after it assigns the field, even when the value is unchanged. The
        /// string passed must match the property name, or listeners are given a name that no
        /// property has.
        /// </summary>
        [JsonProperty("dependencyId")]
        public int DependencyId { get { return _dependencyId; } set { _dependencyId = value; OnPropertyChanged("DependencyId"); } }

        [JsonProperty("dependencyTableId")]
        public int DependencyTableId { get { return _dependencyTableId; } set { _dependencyTableId = value; OnPropertyChanged("DependencyTableId"); } }

        [JsonProperty("dependencyTypeId")]
        public int DependencyTypeId { get { return _dependencyTypeId; } set { _dependencyTypeId = value; OnPropertyChanged("DependencyTypeId"); } }

        [JsonProperty("dependencyTypeName")]
        public string DependencyTypeName { get { return _dependencyTypeName; } set { _dependencyTypeName = value; OnPropertyChanged("DependencyTypeName"); } }

        [JsonProperty("dependencyValue")]
        public int DependencyValue { get { return _dependencyValue; } set { _dependencyValue = value; OnPropertyChanged("DependencyValue"); } }

        [JsonProperty("dependencyValueDescription")]
        public string DependencyValueDescription { get { return _dependencyValueDescription; } set { _dependencyValueDescription = value; OnPropertyChanged("DependencyValueDescription"); } }

        #endregion Public Properties
    }
}
