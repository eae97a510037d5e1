/*
 * Exposes each SecurityProtocolType value as a constant of a static class so callers can combine
 * protocol flags. Tls13 is built by casting a number to the enum instead of naming an existing
 * member.
 */
using System.Net;

namespace WebUrl35
{
    // Fix Web request or response is null in .net 4.5 https
    // https://stackoverflow.com/questions/2859790/the-request-was-aborted-could-not-create-ssl-tls-secure-channel/34191157
    public static class SecurityProtocolTypeExtensions
    {
        public const SecurityProtocolType SystemDefault = SecurityProtocolType.SystemDefault;
        public const SecurityProtocolType Ssl3 = SecurityProtocolType.Ssl3;
        public const SecurityProtocolType Tls = SecurityProtocolType.Tls;
        public const SecurityProtocolType Tls11 = SecurityProtocolType.Tls11;
        public const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;
        public const SecurityProtocolType Tls13 = (SecurityProtocolType)12288;
    }
}
