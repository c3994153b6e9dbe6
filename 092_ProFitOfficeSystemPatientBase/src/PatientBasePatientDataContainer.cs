/*
 * Holds one client's editable details, with a change notification for each field. The IClient
 * constructor copies every field from a client record, and Gender is stored as an int. Equals and
 * GetHashCode compare and hash all eighteen fields, so two containers with the same details count
 * as equal.
 */
using System;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.Shared.Framework.MVVM;
using GenderType = ProFit.OfficeSystem.PatientBase.Data.Common.Gender;

namespace ProFit.OfficeSystem.PatientBase
{
    public class PatientBasePatientDataContainer : BaseNotifyPropertyChanged, IPatientBasePatientDataContainer
    {
        private string _firstName;
        private string _lastName;
        private DateTime? _birthDate;
        private int _gender;
        private string _workPhone;
        private string _state;

        private string _addressLine1;
        private string _addressLine2;
        private string _city;
        private string _comments;
        private string _country;
        private string _emailAddress;
        private string _homePhone;
        private string _middleName;
        private string _mobilePhone;
        private string _occupation;
        private string _postalCode;
        private string _socialSecurityNumber;


        /// <summary>
        /// Leaves strings and BirthDate null and Gender at 0.
        /// </summary>
        public PatientBasePatientDataContainer()
        {
        }

        /// <summary>
        /// Each assignment goes through a setter. The hand-written setters only raise
        /// PropertyChanged when the value differs from the current one, so null fields in the
        /// client record raise nothing.
        /// </summary>
        public PatientBasePatientDataContainer(IClient clientData)
        {
            AddressLine1 = clientData.AddressLine1;
            AddressLine2 = clientData.AddressLine2;
            BirthDate = clientData.BirthDate;
            City = clientData.City;
            Comments = clientData.Comments;
            Country = clientData.Country;
            EmailAddress = clientData.EmailAddress;
            FirstName = clientData.FirstName;

            // The three known enum values are stored as their int casts, so a Female client gives
            // Gender = (int)GenderType.Female. Any other value matches no case and leaves Gender
            // as it was, which is 0 on a new instance.
            switch (clientData.Gender)
            {
                case GenderType.Male:
                    Gender = (int)GenderType.Male;
                    break;
                case GenderType.Female:
                    Gender = (int)GenderType.Female;
                    break;
                case GenderType.Unknown:
                    Gender = (int)GenderType.Unknown;
                    break;
            }

            HomePhone = clientData.HomePhone;
            LastName = clientData.LastName;
            MiddleName = clientData.MiddleName;
            MobilePhone = clientData.MobilePhone;
            Occupation = clientData.Occupation;
            PostalCode = clientData.PostalCode;
            SocialSecurityNumber = clientData.SocialSecurityNumber;
            State = clientData.State;
            WorkPhone = clientData.WorkPhone;
        }

        public string AddressLine1
        {
            get => _addressLine1;

            set
            {
                // String == compares by value, case-sensitive, so assigning the same text or null
                // over null returns early without raising PropertyChanged. The same pattern is
                // used in each hand-written setter in this class.
                if (value == _addressLine1)
                {
                    return;
                }

                _addressLine1 = value;
                // The name is a literal, so it must be changed together with the property name, or
                // listeners that bind by name will miss the update.
                OnPropertyChanged("AddressLine1");
            }
        }

        public string AddressLine2
        {
            get => _addressLine2;

            set
            {
                if (value == _addressLine2)
                {
                    return;
                }

                _addressLine2 = value;
                OnPropertyChanged("AddressLine2");
            }
        }

        /// <summary>
        /// Kept nullable here; PatientBasePatient turns a missing date into DateTime.MinValue when
        /// it copies it.
        /// </summary>
        public DateTime? BirthDate
        {
            get => _birthDate;
            set => SetProperty(ref _birthDate, value);
        }

        public string City
        {
            get => _city;

            set
            {
                if (value == _city)
                {
                    return;
                }

                _city = value;
                OnPropertyChanged("City");
            }
        }

        public string Comments
        {
            get => _comments;

            set
            {
                if (value == _comments)
                {
                    return;
                }

                _comments = value;
                OnPropertyChanged("Comments");
            }
        }

        public string Country
        {
            get => _country;

            set
            {
                if (value == _country)
                {
                    return;
                }

                _country = value;
                OnPropertyChanged("Country");
            }
        }

        public string EmailAddress
        {
            get => _emailAddress;

            set
            {
                if (value == _emailAddress)
                {
                    return;
                }

                _emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        /// <summary>
        /// Holds the int cast of a GenderType value, or 0 when none was mapped.
        /// </summary>
        public int Gender
        {
            get => _gender;
            set => SetProperty(ref _gender, value);
        }

        public string HomePhone
        {
            get => _homePhone;

            set
            {
                if (value == _homePhone)
                {
                    return;
                }

                _homePhone = value;
                OnPropertyChanged("HomePhone");
            }
        }

        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        public string MiddleName
        {
            get => _middleName;

            set
            {
                if (value == _middleName)
                {
                    return;
                }

                _middleName = value;
                OnPropertyChanged("MiddleName");
            }
        }

        public string MobilePhone
        {
            get => _mobilePhone;

            set
            {
                if (value == _mobilePhone)
                {
                    return;
                }

                _mobilePhone = value;
                OnPropertyChanged("MobilePhone");
            }
        }

        public string Occupation
        {
            get => _occupation;

            set
            {
                if (value == _occupation)
                {
                    return;
                }

                _occupation = value;
                OnPropertyChanged("Occupation");
            }
        }

        public string PostalCode
        {
            get => _postalCode;

            set
            {
                if (value == _postalCode)
                {
                    return;
                }

                _postalCode = value;
                OnPropertyChanged("PostalCode");
            }
        }

        public string SocialSecurityNumber
        {
            get => _socialSecurityNumber;

            set
            {
                if (value == _socialSecurityNumber)
                {
                    return;
                }

                _socialSecurityNumber = value;
                OnPropertyChanged("SocialSecurityNumber");
            }
        }

        public string State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public string WorkPhone
        {
            get => _workPhone;
            set => SetProperty(ref _workPhone, value);
        }

        /// <summary>
        /// The as cast gives null for any other type, and the typed overload returns false for
        /// null.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as PatientBasePatientDataContainer);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the repeated multiply by 397 wrap around on overflow instead of
            // throwing when the build checks arithmetic. Each step computes hash = hash * 397 ^
            // fieldHash, and null fields contribute 0. For example, a new empty container hashes
            // to 0: the null strings give 0, the empty nullable BirthDate hashes to 0, and Gender
            // is 0.
            unchecked
            {
                // Reading some backing fields and some properties gives the same values, because
                // those getters just return their fields.
                var hashCode = (_firstName != null ? _firstName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_lastName != null ? _lastName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ _birthDate.GetHashCode();
                hashCode = (hashCode * 397) ^ (AddressLine1 != null ? AddressLine1.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AddressLine2 != null ? AddressLine2.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (City != null ? City.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Comments != null ? Comments.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Country != null ? Country.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (EmailAddress != null ? EmailAddress.GetHashCode() : 0);
                // The int is mixed in directly, so its value acts as its own hash.
                hashCode = (hashCode * 397) ^ Gender;
                hashCode = (hashCode * 397) ^ (HomePhone != null ? HomePhone.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MiddleName != null ? MiddleName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MobilePhone != null ? MobilePhone.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Occupation != null ? Occupation.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PostalCode != null ? PostalCode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SocialSecurityNumber != null ? SocialSecurityNumber.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (State != null ? State.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (WorkPhone != null ? WorkPhone.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Uses the same eighteen fields as GetHashCode, so equal containers also hash equally.
        /// Because every field can be changed, an instance whose fields change while it is a
        /// dictionary key or set member gets a different hash.
        /// </summary>
        protected bool Equals(PatientBasePatientDataContainer other)
        {
            // A null other, or anything that was not this type, is never equal.
            if (other == null)
            {
                return false;
            }

            // The two-argument Equals here is the static object.Equals. It treats two nulls as
            // equal and then calls the instance Equals, so strings compare ordinally and
            // case-sensitively, while the nullable date and the int Gender are boxed and compared
            // by value.
            return Equals(FirstName, other.FirstName) && Equals(LastName, other.LastName) &&
                   Equals(BirthDate, other.BirthDate) && Equals(AddressLine1, other.AddressLine1) &&
                   Equals(AddressLine2, other.AddressLine2) && Equals(City, other.City) &&
                   Equals(Comments, other.Comments) && Equals(Country, other.Country) &&
                   Equals(EmailAddress, other.EmailAddress) && Equals(Gender, other.Gender) &&
                   Equals(HomePhone, other.HomePhone) && Equals(MiddleName, other.MiddleName) &&
                   Equals(MobilePhone, other.MobilePhone) && Equals(Occupation, other.Occupation) &&
                   Equals(PostalCode, other.PostalCode) && Equals(SocialSecurityNumber, other.SocialSecurityNumber) &&
                   Equals(State, other.State) && Equals(WorkPhone, other.WorkPhone);
        }
    }
}
