/*
 * Carries one incident report as a flat set of get/set properties with no logic. A JSON row maps
 * onto it by property name when read through a Json.NET conversion such as ToObject, and any field
 * the row lacks keeps its default. Most fields are strings. Dates, times and head counts use
 * nullable types, so an absent value stays null rather than becoming a zero date or a zero count.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An incident report of a site or a user, as GetIncidents returns it and SaveIncident stores it. Yes/No answers
    /// hold the answer's text.
    /// </summary>
    public class Incidents
    {
        #region Public Properties

        /// <summary>
        /// Json.NET matches each property to a JSON field of the same name, ignoring case, so
        /// renaming a property stops it being filled from the service's rows.
        /// </summary>
        public string AlarmActivated { get; set; }
        public string AllToNotify { get; set; }
        public string Ambulance { get; set; }
        public string BDM { get; set; }
        public string BDMNotified { get; set; }
        public string BodyPartInjured { get; set; }
        public string CCTVRetained { get; set; }
        public string Claim { get; set; }
        public string ClosureDuration { get; set; }
        /// <summary>
        /// Nullable, so a row with no create date, or with a JSON null, leaves null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? CreateDate { get; set; }
        public int? CreateId { get; set; }
        public string CrimeReference { get; set; }
        /// <summary>
        /// Separate from IncidentDate and CreateDate; each of the three may be null on its own.
        /// </summary>
        public DateTime? DateReported { get; set; }
        public string DirectToHospital { get; set; }
        public string Duration { get; set; }
        public string EHInvolvement { get; set; }
        public string EHInvolvementDesc { get; set; }
        public string EnteredBy { get; set; }
        public string EnteredByPosition { get; set; }
        /// <summary>
        /// Free text; nothing here checks its format.
        /// </summary>
        public string EOEmail { get; set; }
        public string EOIssuesRaised { get; set; }
        public string EOName { get; set; }
        public string EORatingGiven { get; set; }
        /// <summary>
        /// A score held as text, so whatever the service sends is kept unchanged; parse it before
        /// comparing numerically, since "10" sorts before "9" as a string.
        /// </summary>
        public string EORatingScore { get; set; }
        public string EOReportIssued { get; set; }
        public string EOTelephone { get; set; }
        public string Escalated { get; set; }
        public string EscalatedName { get; set; }
        /// <summary>
        /// Held as text rather than a number; nothing here parses or totals it.
        /// </summary>
        public string EstimatedLoss { get; set; }
        public string ExcessOfClaim { get; set; }
        public string FHSM { get; set; }
        public string FireBrigade { get; set; }
        public string FireCause { get; set; }
        public string FoodSubstance { get; set; }
        public string FuturePrevention { get; set; }
        public string GoodwillGesture { get; set; }
        public string GP { get; set; }
        public string GPSample { get; set; }
        public string GuestComplaintRefNo { get; set; }
        public string GuestContacted { get; set; }
        public string HospitalOver24H { get; set; }
        public string HSEIncidentNumber { get; set; }
        /// <summary>
        /// Head counts are nullable: null means not given, which is not the same as 0 ill adults.
        /// </summary>
        public int? IllAdults { get; set; }
        public int? IllChildren { get; set; }
        public string Improvements { get; set; }
        public DateTime? IncidentDate { get; set; }
        public string IncidentDescription { get; set; }
        /// <summary>
        /// A plain int, so a row lacking this field yields 0, while a JSON null here makes Json.NET
        /// throw instead of defaulting.
        /// </summary>
        public int IncidentId { get; set; }
        public string IncidentLocation { get; set; }
        /// <summary>
        /// Time of day, kept apart from IncidentDate; Json.NET reads a TimeSpan from text such as
        /// "14:30:00", giving 14 hours 30 minutes.
        /// </summary>
        public TimeSpan? IncidentTime { get; set; }
        public string IncidentType { get; set; }
        public string Injured { get; set; }
        public string InjuredPartyAddress { get; set; }
        /// <summary>
        /// Age is text and is not derived from InjuredPartyDOB here, so the two can disagree.
        /// </summary>
        public string InjuredPartyAge { get; set; }
        public DateTime? InjuredPartyDOB { get; set; }
        public string InjuredPartyEmail { get; set; }
        public string InjuredPartyGender { get; set; }
        public string InjuredPartyJobTitle { get; set; }
        public string InjuredPartyName { get; set; }
        public string InjuredPartyOffWork { get; set; }
        public string InjuredPartyRelationship { get; set; }
        public string InjuredPartyTelephone { get; set; }
        public string InjuredPartyTitle { get; set; }
        public string Injury { get; set; }
        public string KindOfAccident { get; set; }
        public string Lighting { get; set; }
        public string Machines { get; set; }
        public string MealsSold { get; set; }
        /// <summary>
        /// Like IncidentId, this is non-nullable and is 0 when the field is absent.
        /// </summary>
        public int MultiUserId { get; set; }
        /// <summary>
        /// Either this date or NoFurtherActionUserId may be null alone; nothing here requires them
        /// to be set together.
        /// </summary>
        public DateTime? NoFurtherActionDate { get; set; }
        public int? NoFurtherActionUserId { get; set; }
        public string NSFVisit { get; set; }
        public string OD { get; set; }
        public string OffendingPartyAddress { get; set; }
        public string OffendingPartyAge { get; set; }
        public string OffendingPartyGender { get; set; }
        public string OffendingPartyJobTitle { get; set; }
        public string OffendingPartyName { get; set; }
        public string OffendingPartyOffWork { get; set; }
        public string OffendingPartyRelationship { get; set; }
        public string OffWorkSevenDays { get; set; }
        public string OM { get; set; }
        /// <summary>
        /// A nullable TimeSpan, read the same way as IncidentTime.
        /// </summary>
        public TimeSpan? OnsiteTime { get; set; }
        public string OtherComments { get; set; }
        public string PaidByClient { get; set; }
        /// <summary>
        /// Nothing here checks that IllAdults stays within PartyAdults, or IllChildren within
        /// PartyChildren.
        /// </summary>
        public int? PartyAdults { get; set; }
        public int? PartyChildren { get; set; }
        public string PhotoProof { get; set; }
        public string Police { get; set; }
        public string ProductBatchCode { get; set; }
        public string ProductCode { get; set; }
        /// <summary>
        /// No order between the delivery date and ProductUseByDate is enforced here.
        /// </summary>
        public DateTime? ProductDeliveryDate { get; set; }
        public string ProductDistributor { get; set; }
        public string ProductName { get; set; }
        public string ProductQualityIssue { get; set; }
        public string ProductQuantityAffected { get; set; }
        public string ProductReachGuest { get; set; }
        public DateTime? ProductUseByDate { get; set; }
        public string PubClosure { get; set; }
        public DateTime? PubNotifiedDate { get; set; }
        public string PubTeamIllness { get; set; }
        public string PubTeamIllnessDesc { get; set; }
        public string ReasonForClosure { get; set; }
        public string Region { get; set; }
        public string ReportedBy { get; set; }
        public string ReportedToAuthorities { get; set; }
        public string Rescuscitation { get; set; }
        public string Resolved { get; set; }
        public string Results { get; set; }
        public string ResultsDetails { get; set; }
        public string RiddorReportable { get; set; }
        public string RiskAssessment { get; set; }
        public string Samples { get; set; }
        public string SamplesAnalysis { get; set; }
        public string SamplesDetails { get; set; }
        public string Sensitive { get; set; }
        public string Submitted { get; set; }
        public string SupplierResponseReceived { get; set; }
        public string SupportCentreNotes { get; set; }
        public string Symptoms { get; set; }
        public string Telephone { get; set; }
        public string TreatmentDetails { get; set; }
        public string TreatmentGiven { get; set; }
        public string TypeOfIncident { get; set; }
        public string Unconscious { get; set; }
        public string Weapon { get; set; }
        public string WetDry { get; set; }
        public string WitnessDetails { get; set; }
        public string Witnesses { get; set; }

        #endregion Public Properties
    }
}
