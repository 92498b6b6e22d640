
/*
 * Login input whose Key is a byte array; Newtonsoft.Json writes a byte array as a base64 string.
 */
namespace MyDaltenia
{
    public class LoginInfo
    {
        public long Username { get; set; }
        public string Password { get; set; }
        public string Version { get; set; }
        public string Phone { get; set; }
        public float Lat { get; set; }
        public float Lng { get; set; }
        public string OSVersion { get; set; }
        public byte[] Key { get; set; }
        public string Language { get; set; }
    }
}
