/*
 * Builds the Registration-based profile from a ChgService.UserInfo record by copying its
 * properties one by one in the constructor. No value is checked, converted or defaulted along the
 * way, so the object holds exactly what the service record held.
 */
namespace Challenger.Droid
{
    /// <summary>
    /// The profile the web service returns at login, as the IUserInfo that ServiceCall.Login hands to
    /// the shared code. LastRatingDate and ToSync keep their defaults.
    /// </summary>
    public class UserInfo : Registration
    {
        /// <summary>
        /// ui must not be null, since the first assignment already reads from it. A property that
        /// Registration gains stays at its default here until a matching assignment is added to
        /// this list.
        /// </summary>
        public UserInfo(ChgService.UserInfo ui)
        {
            FirstName = ui.FirstName;
            LastName = ui.LastName;
            Gender = ui.Gender;
            DateOfBirth = ui.DateOfBirth;
            Activity = ui.Activity;
            Email = ui.Email;
            Password = ui.Password;
            Nickname = ui.Nickname;
            City = ui.City;
            Level = ui.Level;
            Oid = ui.Oid;
            License = ui.License;
            // This is the one mapping between differently named properties: the record's
            // IOSRegistrationDate fills RegistrationDate.
            RegistrationDate = ui.IOSRegistrationDate;
            CompletedTrainings = ui.CompletedTrainings;
            IsPC = ui.IsPC;
            Purchases = ui.Purchases;
            Info = ui.Info;
            Token = ui.Token;
            Weight = ui.Weight;
            RegisteredForChampionsTour19 = ui.RegisteredForChampionsTour19;
            NumberOfPeopleChampionsTour19 = ui.NumberOfPeopleChampionsTour19;
            ChampionsTermsAccepted = ui.ChampionsTermsAccepted;
            ChampionsTermsAcceptDate = ui.ChampionsTermsAcceptDate;
            ChampionsPrivacyTermsAccepted = ui.ChampionsPrivacyTermsAccepted;
            ChampionsPrivacyTermsAcceptDate = ui.ChampionsPrivacyTermsAcceptDate;
            BillingInfoStreet = ui.BillingInfoStreet;
            BillingInfoHouseNumber = ui.BillingInfoHouseNumber;
            BillingInfoCity = ui.BillingInfoCity;
            BillingInfoProvince = ui.BillingInfoProvince;
            BillingInfoCAP = ui.BillingInfoCAP;
            BillingInfoCodiceFiscale = ui.BillingInfoCodiceFiscale;
            BillingInfoInvoiceNumber = ui.BillingInfoInvoiceNumber;
            FederationCardNumber = ui.FederationCardNumber;
            MedicalCertificate = ui.MedicalCertificate;
            ChampionsTourDiscounted = ui.ChampionsTourDiscounted;
            RegisteredToChampionsBuffet = ui.RegisteredToChampionsBuffet;
            BikeWeight = ui.BikeWeight;
        }
    }
}
