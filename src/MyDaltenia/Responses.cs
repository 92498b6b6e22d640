/*
 * Declares plain data classes with public fields and no logic of their own. Two reply classes
 * share an ok flag, a LogedOut flag and a Message. One of them adds an Info string. The other adds
 * image bytes and a Documents status for each image. The remaining classes hold voucher groups and
 * profile, financial, health and relative details. Every string field starts as an empty string
 * and every list as an empty list, while the byte arrays start as null.
 */
using System.Collections.Generic;

namespace MyDaltenia
{
    public class PromotionInfoResponse
    {
        public bool ok;
        public bool LogedOut;
        public string Info = "";
        public string Message = "";
    }

    public class VoucherCategory
    {
        public string Name = "";
        public List<Voucher> Vouchers = new List<Voucher>();
    }

    /// <summary>
    /// NotSeen is the enum's zero value, so a status field that is never assigned reads as NotSeen.
    /// </summary>
    public enum Documents
    {
        NotSeen,
        Uploaded,
        Verified,
        Rejected
    }

    public class UploadedDocumentsResponse
    {
        public bool ok;
        public bool LogedOut;
        public bool IsAllowed;
        public byte[] ProfileImage;
        public byte[] IDFront;
        public byte[] IDBack;
        public byte[] BillPic;
        public Documents IDFrontStatus;
        public Documents IDBackStatus;
        public Documents BillPicStatus;
        public string Message = "";
    }

    public class FinancialInfoRest
    {
        public List<string> FinachalInfoCollection = new List<string>();
        public bool isCoporate;
        public string AccNumber = "";
        public int Comission;
        public string CompanyName = "";
        public string CompanyPost = "";
        public string FaxPhone = "";
        public string MobilePhone = "";
        public string Organization = "";
        public string OrgPhone = "";
    }

    public class HealthInfoRest
    {
        public List<string> HealtInfo = new List<string>();
        public string Email = "";
        public bool IsMale;
        public string Hobbies = "";
        public string Income = "";
        public string FatherOccup = "";
        public string MotherOccup = "";
        public string LastName = "";
        public string Occupations = "";
        public string OtherHobby = "";
    }

    public class HealthRelativeInfoRest
    {
        public string Name = "";
        public string FamilyName = "";
        public bool IsMale;
        /// <summary>
        /// Year, Month and Day are held as separate strings rather than as a date, so nothing here
        /// checks that together they form a valid date.
        /// </summary>
        public string Year = "";
        public string Month = "";
        public string Day = "";
        public string Address = "";
        public string City = "";
        public string Denomination = "";
        public string Mobile = "";
        public string Phone = "";
        public string FaxPhone = "";
        public string Province = "";
        public string EMPhone = "";
    }
}
