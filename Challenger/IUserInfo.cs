using System;

namespace Challenger
{
    /// <summary>
    /// Read-write shape of a logged-in user, as returned by IService.Login. It carries profile
    /// data, credentials, the level, the completed-training count, license, purchases, a sync flag
    /// and a token. A second block holds Champions Tour registration, terms acceptance, billing and
    /// federation details, a medical certificate and bike weight.
    /// </summary>
    public interface IUserInfo
    {

        string FirstName { get; set; }
        string LastName { get; set; }
        /// <summary>
        /// A string, not the Gender enum, so any text can be stored.
        /// </summary>
        string Gender { get; set; }
        /// <summary>
        /// Dates of birth and registration are strings, while LastRatingDate and the Champions
        /// accept dates are DateTime.
        /// </summary>
        string DateOfBirth { get; set; }
        string Activity { get; set; }
        string Email { get; set; }
        string Password { get; set; }        
        string Nickname { get; set; }
        string City { get; set; }
        int Level { get; set; }
        long Oid { get; set; }
        /// <summary>
        /// A string, not the License enum, so it takes no numeric mapping from that enum.
        /// </summary>
        string License { get; set; }
        string RegistrationDate { get; set; }
        int CompletedTrainings { get; set; }
        bool IsPC { get; set; }        
        DateTime LastRatingDate { get; set; }
        string Purchases { get; set; }
        bool ToSync { get; set; }
        string Info { get; set; }
        string Token { get; set; }
        double Weight { get; set; }

        #region ChampionsTour        
        /// <summary>
        /// The 19 suffix matches IService.ChampionsTour19Flag and
        /// DontShowChampionsTour19BannerFlag.
        /// </summary>
        bool RegisteredForChampionsTour19 { get; set; }
        int NumberOfPeopleChampionsTour19 { get; set; }
        bool ChampionsTermsAccepted { get; set; }
        DateTime ChampionsTermsAcceptDate { get; set; }
        bool ChampionsPrivacyTermsAccepted { get; set; }
        DateTime ChampionsPrivacyTermsAcceptDate { get; set; }
        string BillingInfoStreet { get; set; }
        string BillingInfoHouseNumber { get; set; }
        string BillingInfoCity { get; set; }
        string BillingInfoProvince { get; set; }
        string BillingInfoCAP { get; set; }
        string BillingInfoCodiceFiscale { get; set; }
        /// <summary>
        /// The invoice number is an int, while every other billing field is a string.
        /// </summary>
        int BillingInfoInvoiceNumber { get; set; }
        string FederationCardNumber { get; set; }
        /// <summary>
        /// Raw certificate bytes are kept in memory on the user object.
        /// </summary>
        byte[] MedicalCertificate { get; set; }
        bool ChampionsTourDiscounted { get; set; }
        /// <summary>
        /// An int, not a bool, so it can hold values other than yes or no.
        /// </summary>
        int RegisteredToChampionsBuffet { get; set; }
        double BikeWeight { get; set; }
        #endregion
    }
}
