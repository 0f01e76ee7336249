/*
 * Builds, encodes and checks signed tokens. CreateToken fills in the UId, an expiry, a pass
 * derived from the UId, and an HMAC-SHA256 digest of the UId and expiry. EncodeToken turns a token
 * into Base64 of JSON-shaped text, and DecodeToken parses that text back with Json.NET. IsValid
 * recomputes the digest and checks the expiry.
 */
using Newtonsoft.Json;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;
using System;
using System.Text;
using System.Security.Cryptography;

namespace PrileTia.Endgods.Security.Token
{
    public class TokenData
    {
        public long UId { get; set; } = 0;
        public DateTime TokenValidTill { get; set; } = DateTime.MinValue;
        public string TokenPass { get; set; } = null;
        public string TokenDigest { get; set; } = null;

        /// <summary>
        /// This is the HMAC key that Sign uses. Changing it makes every digest issued before the
        /// change fail IsValid.
        /// </summary>
        static string SecretKey = "YOUR_SECRET_KEY";

        static string MakeToken(TokenData td)
        {
            return MakeToken(td.UId, td.TokenValidTill.ToIso8601String());
        }
        /// <summary>
        /// Only the UId and the expiry text are signed, so the digest does not cover TokenPass.
        /// </summary>
        static string MakeToken(long uid, string date)
        {
            string raw = string.Format("{{\"UId\":{0}, \"TokenValidTill\":\"{1}\"}}",
                                        uid, date);
            string digest = Sign(raw);
            return digest;
        }

        /// <summary>
        /// Returns the HMAC-SHA256 of the input's ASCII bytes as 64 uppercase hex characters, two
        /// per byte.
        /// </summary>
        static string Sign(string input)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes(SecretKey)))
            {
                byte[] inputB = Encoding.ASCII.GetBytes(input);
                byte[] hash = hmac.ComputeHash(inputB);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns the MD5 of the input's ASCII bytes as 32 uppercase hex characters.
        /// CreateTokenPass is its only caller.
        /// </summary>
        static string Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputB = Encoding.ASCII.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputB);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
        static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.ASCII.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
        static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.ASCII.GetString(base64EncodedBytes);
        }
        /// <summary>
        /// Builds the JSON-shaped text by hand and logs the UId and expiry at Debug level, leaving
        /// the pass and digest out of the log. It then Base64-encodes the ASCII bytes of the text.
        /// </summary>
        static public string EncodeToken(TokenData td)
        {
            string raw = string.Format("{{\"UId\":{0}, \"TokenValidTill\":\"{1}\", \"TokenPass\":\"{2}\", \"TokenDigest\":\"{3}\"}}",
                            td.UId, td.TokenValidTill.ToIso8601String(),
                            td.TokenPass, td.TokenDigest);
            LoggerManager.GetCurrentLogger().Debug(string.Format("Encoding token for UId {0}, valid till {1}",
                            td.UId, td.TokenValidTill.ToIso8601String()));
            return Base64Encode(raw);
        }

        /// <summary>
        /// Reverses EncodeToken: it turns the Base64 back into ASCII text, then Json.NET maps the
        /// four property names onto a new TokenData. Input that is not valid Base64 makes
        /// Convert.FromBase64String throw a FormatException.
        /// </summary>
        static public TokenData DecodeToken(string token)
        {
            string decodedJsonStr = Base64Decode(token);
            TokenData td = JsonConvert.DeserializeObject<TokenData>(decodedJsonStr);
            return td;
        }

        /// <summary>
        /// The pass depends only on the uid, so every token issued for the same uid gets the same
        /// pass.
        /// </summary>
        static public string CreateTokenPass(long uid)
        {
            return Hash(string.Format("{0}@players.example", uid));
        }

        /// <summary>
        /// Example: a timeNow of 08:00 gives a TokenValidTill of 18:00, and the digest is computed
        /// over that same expiry text.
        /// </summary>
        static public TokenData CreateToken(long uid, DateTime timeNow)
        {
            // Set Valid Time To 10 hour Late = time.Now + 10h
            DateTime date = timeNow.AddHours(10);
            string pass = TokenData.CreateTokenPass(uid);
            string digest = TokenData.MakeToken(uid, date.ToIso8601String());
            return new TokenData()
            {
                UId = uid,
                TokenValidTill = date,
                TokenPass = pass,
                TokenDigest = digest,
            };
        }

        /// <summary>
        /// Returns false if UId or TokenValidTill changed after signing, or if the expiry is
        /// earlier than DateTime.UtcNow. The recomputed digest matches only when ToIso8601String
        /// renders the decoded date exactly as it did at creation.
        /// </summary>
        static public bool IsValid(TokenData token)
        {
            string digest = TokenData.MakeToken(token);
            if (token.TokenDigest != digest)
            {
                return false;
            }
            if (token.TokenValidTill < DateTime.UtcNow)
            {
                return false;
            }
            return true;
        }
    }
}
