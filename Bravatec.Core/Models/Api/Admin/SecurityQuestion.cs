/*
 * Pairs a user id and a lookup id with a question and its answer text. The fields are mapped to
 * JSON keys, and every set notifies through Base.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class SecurityQuestion : Base
    {
        #region Private Variables

        private int _userId;
        private int _lookupId;
        private string _question;
        private string _answer;

        #endregion Private Variables

        #region Public Properties

        [JsonProperty("userId")]
        public int UserId { get { return _userId; } set { _userId = value; OnPropertyChanged("UserId"); } }

        /// <summary>
        /// UserId and LookupId are non-nullable ints that read as 0 when their keys are missing.
        /// </summary>
        [JsonProperty("lookupId")]
        public int LookupId { get { return _lookupId; } set { _lookupId = value; OnPropertyChanged("LookupId"); } }

        [JsonProperty("question")]
        public string Question { get { return _question; } set { _question = value; OnPropertyChanged("Question"); } }

        [JsonProperty("answer")]
        public string Answer { get { return _answer; } set { _answer = value; OnPropertyChanged("Answer"); } }

        #endregion Public Properties
    }
}
