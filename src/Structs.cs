/*
 * Holds a three-valued flag enum and a serializable plain record of user account and contact
 * fields, with a nested enum for the user role.
 */
using System;

namespace Zalvevex.WIF
{
    public enum TriStateEnum { True, False, Unknown }

    [Serializable]
    public struct UserDetails
    {
        public int ID;
        public string Name;
        public string Password;
        public int ContactNumber;
        public string ContactEmail;
        public int EvaluationPeriod;
        public string SessionId;
        public int PartnerId;
        public UserTypeEnum UserType;

        public enum UserTypeEnum { Admin, General, SuperUser }
    }
}
