/*
 * Snapshot of the profile fields sent in the user tracking event. It is saved per user and
 * compared field by field to decide whether a new event is due.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Managers.Omniata
{
    public class TrackingUserData
    {
        public string countryCode;
        public string dateOfBirth;
        public string gender;
        public string locale;
        public string timezone;

        [Preserve]
        public TrackingUserData()
        {
        }

        public TrackingUserData(string countryCode, string dateOfBirth, string gender, string locale, string timezone)
        {
            this.countryCode = countryCode;
            this.dateOfBirth = dateOfBirth;
            this.gender = gender;
            this.locale = locale;
            this.timezone = timezone;
        }

        public bool IsEqualTo(TrackingUserData otherTrackingUserData)
        {
            // A null record never counts as equal, so the caller treats the data as changed.
            if (otherTrackingUserData == null) return false;

            // Strings are compared by value with ==, and two null fields count as equal, so a null
            // field and an empty string differ.
            if (otherTrackingUserData.countryCode == countryCode && otherTrackingUserData.dateOfBirth == dateOfBirth &&
                otherTrackingUserData.gender == gender && otherTrackingUserData.locale == locale &&
                otherTrackingUserData.timezone == timezone)
            {
                return true;
            }

            return false;
        }
    }
}
