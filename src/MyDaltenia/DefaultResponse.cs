/*
 * Plain data classes that hold results and input values as public fields or auto-properties, with
 * no behaviour beyond their initial values. Several reply classes repeat the same trio of a
 * success flag (ok or Result), a LogedOut flag and a Message string. Strings with an initializer
 * start as "" and lists start empty. Uninitialized strings start as null, and uninitialized
 * DateTime fields start as DateTime.MinValue. Newtonsoft.Json, which WCFRestClient uses, reads and
 * writes public fields and properties alike, so the mix of the two here serializes the same way.
 */
using System;
using System.Collections.Generic;

namespace MyDaltenia
{
   /// <summary>
   /// EventDate takes DateTime.Now in local time when the instance is built, so a deserialized copy
   /// keeps that construction time if the incoming data has no EventDate.
   /// </summary>
   public class DefaultResponse
    {
        public bool ok;
        public string Message;
        public bool LogedOut;
		/// <summary>
		/// Starts as "" rather than null, so it can be concatenated or compared without a null
		/// check.
		/// </summary>
		public string ClientIPAddress = "";
		public DateTime EventDate = DateTime.Now;
    }

    public class VouchersResp
    {
        public bool ok;
        public bool LogedOut;
        public List<Voucher> Vouchers = new List<Voucher>();
        public string Message = "";
    }

	/// <summary>
	/// Same shape as VouchersResp, except that its list, also named Vouchers, holds VoucherCategory
	/// items instead of Voucher items.
	/// </summary>
	public class VouchersCategoryResp
    {
        public bool ok;
        public bool LogedOut;
        public List<VoucherCategory> Vouchers = new List<VoucherCategory>();
        public string Message = "";
    } 

    /// <summary>
    /// Every member is a string, including numeric-looking ones such as amount, duration and the
    /// credit fields. Any arithmetic needs parsing first; an unset field is "", so int.Parse throws
    /// on it and TryParse reports false.
    /// </summary>
    public class UserService
    {
        public string id = "";
        public string amount = "";
        public string amount_debt = "";
        public string duration = "";
        public string insert = "";
        public string start = "";
        public string end = "";
        public string added_credit = "";
        public string real_credit = "";
        public string remained_credit = "";
        public string acc_status = "";
        public string name = "";
        public string sub_type = "";
        public string ratio = "";
        public string acc_status_en = "";
    }

    /// <summary>
    /// Unlike UserService, the counters here are numeric and start at zero, and ExpirationDate
    /// stays DateTime.MinValue until it is assigned.
    /// </summary>
    public class ServiceStatus
    {
        public bool End;
        public long Total;
        public long Remain;
        public int Duration;
        public long RemainDay;
        public DateTime ExpirationDate;
        public bool Stepy;
        public bool ok;
        public bool UsingFireCracker;
        public bool Online;
        public bool LogedOut;
        public string ServiceName = "";
        public string RemainDate = "";
        public string IPAddress = "";
        public string RequestIP = "";
        /// <summary>
        /// Created up front, so a freshly built ServiceStatus never has a null FireCracker.
        /// </summary>
        public FireCracker FireCracker = new FireCracker();
        public string Message = "";
		public DateTime EventDate = DateTime.Now;
    }

    /// <summary>
    /// Mixes auto-properties with two public fields, LatestVersion and EventDate. The string
    /// properties have no initializer, so they start as null rather than "".
    /// </summary>
    public class UserInfo
    {
        public string FullName { get; set; }
        public bool LogedIn { get; set; }
        public bool Relogin { get; set; }
        public string ndpasswordHash { get; set; }
        public bool NewVersion { get; set; }
        public string LatestVersion;
        public bool ForceUpdate { get; set; }
        public int Sit { get; set; }
        public string SitDescription { get; set; }
        public int Stars { get; set; }
        public bool Online { get; set; }
        public string ServiceName { get; set; }
        public string IPAddress { get; set; }
        public string RequestIP { get; set; }
        public long Money { get; set; }
        /// <summary>
        /// Guid.Empty until assigned.
        /// </summary>
        public Guid Token { get; set; }
        public string Message { get; set; }
		public DateTime EventDate = DateTime.Now;
    }

    /// <summary>
    /// Three strings, each starting as "", so an unfilled entry reads as empty rather than null.
    /// </summary>
    public class CrmPortRateResp
    {
        public string title = "";
        public string result = "";
        public string realResult = "";
    }

    public class PortStatusResponse
    {
        public bool ok;
        public bool LogedOut;
        public CrmPortRate PortStatus = new CrmPortRate();
        public string Message = "";
		public DateTime EventDate = DateTime.Now;
    }

    /// <summary>
    /// Mirrors PortStatusResponse field for field, including the PortStatus field name.
    /// </summary>
    public class PortRateResponse
    {
        public bool ok;
        public bool LogedOut;
        public CrmPortRate PortStatus = new CrmPortRate();
        public string Message = "";
		public DateTime EventDate = DateTime.Now;
    }

    /// <summary>
    /// Each of the nine entries is created up front, so none is null on a fresh instance, even if
    /// incoming data leaves some of them out.
    /// </summary>
    public class CrmPortRate
    {
        public CrmPortRateResp adminstatus = new CrmPortRateResp();
        public CrmPortRateResp profilename = new CrmPortRateResp();
        public CrmPortRateResp operstatus = new CrmPortRateResp();
        public CrmPortRateResp operdownload = new CrmPortRateResp();
        public CrmPortRateResp operupload = new CrmPortRateResp();
        public CrmPortRateResp downloadsnr = new CrmPortRateResp();
        public CrmPortRateResp uploadsnr = new CrmPortRateResp();
        public CrmPortRateResp downloadatn = new CrmPortRateResp();
        public CrmPortRateResp uploadatn = new CrmPortRateResp();
    }

    /// <summary>
    /// Contact data with several values (mobiles, phones, emails) is kept in lists that start
    /// empty. BirthDate is DateTime.MinValue until set.
    /// </summary>
    public class UserInfoUpdating
    {
        public string First = "";
        public string Last = "";
        public string ID = "";
        public string Number = "";
        public string FatherName = "";
        public string BirthPlace = "";
        public List<string> Mobiles = new List<string>();
        public string Type = "";
        public List<string> ContactTells = new List<string>();
        public List<string> Emails = new List<string>();
        public string Address = "";
        public string Account = "";
        public string PostalCode = "";
        public DateTime BirthDate;

        /// <summary>
        /// SMSAlert and the fields after it have no initializer, so the strings among them start as
        /// null, unlike the "" defaults above.
        /// </summary>
        public bool SMSAlert;
        public string RegisterNo;
        public string CEO;
        public string ConnectionName;
        public string ConnectionTell;
        public string EconomicNo;
    }

	/// <summary>
	/// Pairs most value fields with a bool ...Editable flag. Every flag starts false until it is
	/// set.
	/// </summary>
	public class UserDetails
    {
        public string First = "";
        public string Last = "";
        public bool FirstEditable;
        public bool LastEditable;
        public bool LogedOut;
        public int Stars;
        public string ndpasswordHash = "";
        public string OwnerFirst = "";
        public string OwnerLast = "";
        public string OwnerID = "";
        public string ID = "";
        public string Number = "";
        public string FatherName = "";
        public string BirthPlace = "";
        /// <summary>
        /// Mobile and Mobiles are separate fields, and nothing here keeps the single value in step
        /// with the list; the same holds for ContactTell/ContactTells and Email/Emails.
        /// </summary>
        public string Mobile = "";
        public List<string> Mobiles = new List<string>();
        public string Type = "";
        public string ContactTell = "";
        public List<string> ContactTells = new List<string>();
        public string Email = "";
        public string ServiceTell;
        public List<string> Emails = new List<string>();
        public string Address = "";
        public string Account = "";
        public string PostalCode = "";
        public bool ServiceTellEditable;
        /// <summary>
        /// ExpireDate and ExpireDatePersian are independent fields; nothing here derives one from
        /// the other.
        /// </summary>
        public DateTime ExpireDate;
        public string ExpireDatePersian;
        public bool IDEditable;
        public bool NumberEditable;
        public bool FatherNameEditable;
        public bool BirthPlaceEditable;
        public bool MobileEditable;
        public bool TypeEditable;
        public bool ContactTellEditable;
        public bool EmailEditable;
        public bool AddressEditable;
        public bool AccountEditable;
        public bool PostalCodeEditable;
        public DateTime BirthDate;
        public bool BirthDateEditable;
        /// <summary>
        /// BirthDatePersian, like ExpireDatePersian, has no initializer and starts as null.
        /// </summary>
        public string BirthDatePersian;
        public int Concurrent;
        public string Message = "";
		public DateTime EventDate = DateTime.Now;

        public bool SMSAlert;
        public bool SMSAlertEditable;
        public string RegisterNo;
        public bool RegisterNoEditable;
        public string CEO;
        public bool CEOEditable;
        public string ConnectionName;
        public bool ConnectionNameEditable;
        public string ConnectionTell;
        public bool ConnectionTellEditable;
        public string EconomicNo;
        public bool EconomicNoEditable;

        public bool Result;
    }

    /// <summary>
    /// Same members as LoginInfo, except that Key is a string here and a byte array there.
    /// </summary>
    public class LoginInfoRest
    {
        public long Username { get; set; }
        public string Password { get; set; }
        public string Version { get; set; }
        public string Phone { get; set; }
        public float Lat { get; set; }
        public float Lng { get; set; }
        public string OSVersion { get; set; }
        public string Key { get; set; }
        public string Language { get; set; }
    }

    /// <summary>
    /// The four counters are longs that start at zero, so an unfilled reply reads as no usage.
    /// </summary>
    public class Usage
    {
        public long UsageTime;
        public long Download;
        public long Upload;
        public long TrafficUsage;
        public bool ok;
        public bool LogedOut;
        public string Message = "";
		public DateTime EventDate = DateTime.Now;
    }

    /// <summary>
    /// The mobile, email and tel lists have no initializer and start as null, unlike the lists in
    /// UserInfoUpdating.
    /// </summary>
    public class UserInfoUpdate
    {
        public string first;
        public string last;
        public string account;
        public string code;
        public string type;
        public string real_1;
        public string real_2;
        public string real_3;

        /// <summary>
        /// The three suffixed parts are kept as separate strings, and nothing here checks or
        /// combines them.
        /// </summary>
        public string real_4_d;
        public string real_4_m;
        public string real_4_y;

        public string real_5;
        public string legal_1;
        public string legal_2;
        public string legal_3;
        public string legal_4;
        public string legal_5;
        public List<string> mobile;
        public List<string> email;
        public List<string> tel;
        public string addr;

        public string sms_alert;
    }

    public class Promotion
    {
        public string PromID;
        public string ImageSrc;
        public string Desc;
        public long Price;
        public string ImageSrcAlt;
    }

    /// <summary>
    /// Despite the plural name, this holds a single item: Promotion without the Price field.
    /// </summary>
    public class Promotions
    {
        public string PromID;
        public string ImageSrc;
        public string Desc;
        public string ImageSrcAlt;
    }

    public class Voucher
    {
        public string Code;
        public string Description;
        public string HiddenCode;
    }

    public class CrmSit
    {
        public string fa = "";
        public string en = "";
    }

    public class PromotionDetail
    {
        public string PromotionInfo = "";
        public string PromotionDescription = "";
    }

    /// <summary>
    /// order defaults to 0, and nothing here sorts by it.
    /// </summary>
    public class PromotionCategories
    {
        public string Name;
        public string Category;
        public int order;
        public List<Promotion> Promotions = new List<Promotion>();
    }

    public class PromotionWithCategoryResponse
    {
        public bool ok;
        public bool LogedOut;
        public List<PromotionCategories> Promotions = new List<PromotionCategories>();
        public string Message = "";
		public DateTime EventDate = DateTime.Now;
    }

    public class PromotionResponse
    {
        public bool ok;
        public bool LogedOut;
        public List<Promotion> Promotions = new List<Promotion>();
        public string Message = "";
		public DateTime EventDate = DateTime.Now;
    }

    /// <summary>
    /// The list holds CrmTransaction items, not the Transaction class below.
    /// </summary>
    public class TransactionResponse
    {
        public bool ok;
        public bool LogedOut;
        public List<CrmTransaction> Transactions = new List<CrmTransaction>();
        public string Message = "";
		public DateTime EventDate = DateTime.Now;
    }

    public class Transaction
    {
        public string Price;
        public DateTime TransactionTimer;
        public string Admin;
    }

    /// <summary>
    /// time is a string and EngTime a DateTime; nothing here converts between them, and EngTime
    /// stays DateTime.MinValue until set.
    /// </summary>
    public class CrmTransaction
    {
        public string id = "";
        public string amount = "";
        public string kind = "";
        public string table = "";
        public string table_id = "";
        public string text = "";
        public string time = "";
        public string admin = "";
        public string desc = "";
        public DateTime EngTime;
    }

    /// <summary>
    /// StartDate and EndDate start as DateTime.MinValue, Traffic and Used start at zero, and
    /// RemainDate starts as null.
    /// </summary>
    public class FireCracker
    {
        public DateTime StartDate;
        public DateTime EndDate;
        public long Traffic;
        public long Used;
        public string RemainDate;
    }

    public class CrmFireCracker
    {
        public string id = "";
        public string start = "";
        public string end = "";
        public string added_credit = "";
        public string used_time = "";
        public string remain_time = "";
        public string upload = "";
        public string download = "";
        public string volume_charge = "";
    }

    /// <summary>
    /// Every member, including flag-like ones such as sale and prevent_register, is a string that
    /// starts as "".
    /// </summary>
    public class CrmInquiry
    {
        public string result = "";
        public string service_availability = "";
        public string skip_check_other = "";
        public string sale = "";
        public string prevent_register = "";
        public string prevent_bw = "";
        public string html_response = "";
    }

    /// <summary>
    /// All three flags start false.
    /// </summary>
    public class DocumentUpload
    {
        public bool Identity;
        public bool Above128;
        public bool Receipt;
    }

    /// <summary>
    /// Refers to its poll by the long PollId and to its question by the Guid QuestionUniqId. isStar
    /// and Stars are independent fields.
    /// </summary>
    public class PollAnswer
    {
        public string Answer = "";
        public string Description = "";
        public long PollId;
        public Guid QuestionUniqId;

        public bool isStar;
        public int Stars;
    }

    /// <summary>
    /// Carries both a long QuestionId and a Guid QuestionUniqId; PollAnswer refers to the question
    /// by the Guid.
    /// </summary>
    public class PollQuestions
    {
        public bool isStar;
        public long QuestionId;
        public Guid QuestionUniqId;
        public string Question = "";
        public List<string> Answers = new List<string>();
    }

    public class PollAnswerResponse
    {
        public bool LogedOut;
        public bool Result;
        public List<PollAnswerAck> Acks = new List<PollAnswerAck>();
        public string Message = "";
    }

    public class PollAnswerAck
    {
        /// <summary>
        /// A Guid, the same type as QuestionUniqId, not the long QuestionId of PollQuestions.
        /// </summary>
        public Guid QuestionId;
        public bool OK;
    }

    public class PollResponse
    {
        public bool LogedOut;
        public bool Result;
        public List<Poll> Polls = new List<Poll>();
        public string Message = "";
    }

    public class Poll
    {
        public long PollId;
        public string PollName = "";
        public string PollHeader = "";
        public string PollDescription = "";
        public List<PollQuestions> Questions = new List<PollQuestions>();
    }

    /// <summary>
    /// The three nested info objects and WorkInfo are created up front and are never null on a
    /// fresh instance. FirstName, LastName and other fields without an initializer start as null.
    /// </summary>
    public class RegisterationInfoRest
    {
        public string FirstName;

        public string LastName;

        public DateTime BirthDate;

        public string PostalCode;

        public string Tell;

        public string Version = "";

        public string Phone = "";

        public string OSVersion = "";

        public int Sdk;

        public float Lat;
        public float Lng;

        public string Mobile;

        public string BirthPlace = "";

        public string EmailAddress = "";

        public string Gender;

        public string Identification;

        public string BirthCertificateNumber;

        public string FatherName;

        public string Account;

        public int ServiceType;

        public string Token = "";

        public bool AskHobby;
        public bool AskWork;
        public string Year = "";
        public string BankCard = "";
        public string City = "";
        public string Province = "";
        public string FilaName = "";
        public bool SendHealth;
        public FinancialInfoRest FinacialInfo = new FinancialInfoRest();
        public HealthInfoRest HealtInfo = new HealthInfoRest();
        public HealthRelativeInfoRest HealthRelInfo = new HealthRelativeInfoRest();
        public List<string> WorkInfo = new List<string>();
    }

    public class RegistrationResponse
    {
        public bool Status;

        public bool AlreadyExist;

        /// <summary>
        /// Unlike the other replies, Message here is a list of strings.
        /// </summary>
        public List<string> Message = new List<string>();

        public string UserName = "";

        public string Password = "";

    }
}
