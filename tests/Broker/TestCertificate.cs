/*
 * Loads a PKCS#12 bundle from a base64 constant and adds its certificate to the CurrentUser My
 * store. It then persists the RSA private key in a CSP key container whose name is derived from
 * the certificate's DER bytes. Dispose removes the certificate from the store and deletes that
 * container. Through IClassFixture, xUnit creates one instance for each test class that uses it,
 * and the shared collection name keeps those classes from running at the same time against the
 * same store.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Tests.Broker
{
    /// <summary>
    /// Puts the test certificate (CN=BKTEST01, self-signed, valid for 100 years) with its private key
    /// into the current user's store for the tests of a class, and takes both out afterwards.
    /// </summary>
    public sealed class TestCertificate : IDisposable
    {
        /// <summary>
        /// The certificate's common name and the login ID the broker tests connect with. Accounts
        /// appear as "F001-" + USER.
        /// </summary>
        public const string USER = "BKTEST01";

        /// <summary>The test classes that put this certificate into the store run one after another.</summary>
        public const string COLLECTION = "User certificate store";

        /// <summary>
        /// Base64 PKCS#12 holding the certificate and its private key, read once in the
        /// constructor.
        /// </summary>
        private const string PFX = "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIlQBYMhMfZZACAggAgIIDaPj9KP/AsuvGaNWm2hTCrCJx5OVauP6/WRBzaFTz0zKeBo+pAzAnK8xo2faJsHhLhql1mDzepZBhaFsf1Qwtns6AHnd+asb9vGtIYdD8RkklyObqUr7z3Zhhc/iszRQ330NAfHiBQfM/pjbZHdaZ8KN9+16k9n7UYENFmT61ShErtcJmMuPkGWorDNyLw2PxWmAnSDcg6tYgrzmvThGuYcWw6R1cIppa+a1DsT0PNPpHbsXfg5NeGqAJm6zfU0wTnbKLXyZiRUWBX+d8h7yEr2I6L4k0wjrcSz/nTg2omme/a09/rHeF7g89TgRAx/ZeIVmGhiZjpdNWaElPTW20o86/l9j7QsCKGtg0RltJOaFVg/JqmS+gF33JFNMktlOqqdWPR+GGLYrbxBIUZYk84uQLHhwvV3ZMszkW9snz+FYeXamcNOZkabEjBU7u3IBEfCipR5p/8pUJA5KPSXag4tc4+nEZCvHoCp7K5eJ325oNw49iUUKhuSY8MvmfmTCgBzIUGvpc+FocknOuqygztQUQvriZ9P53CnzfXO78RS3Lxx/73PuezxkpqscyHbbblYyyhSVDUazllFw9BHDrtr+D40ftNK31b/0MBhqZddopb0wMtff+1QF1teWGZVjIX6RodAV74n18AfuxvnQZj3hscaRKtnHhRdiIPjlFao/3sczmYNXv+C6+EuV5g7gS/a8GXSF2BqY368WRKu2k95TcaYq9aB6UBYFWcQhZ8yS/P69RcFtbGw21MT0fiCRgTNk2qI51zvNuTX0VT+24j6X+Kb+W27Ei78jv2owBoaJzX4KrP/0gWBXrf6LlGBsWuosinfTt50qU4DhD7cQ1xGQeAH2o39YVKlssKGhNJpupSBfibH7kPoZWyABm+Ywr29ShjQAs8HwuLM/J9n5P+zU2afqPZM+XjoZuMvjtfKakX2NYSeCblSaNIZ5MQI6x60gvD1aDMao2X8pH7miNvV6hWPnnG2dnvRjr30nWCfB/urVel4aCgo59WdFdVDmLFVj+b+bWDItjZvAiASehlT8cSHXfA/y0T5660h0Lcym6ogkRzoc55bD2MHsRKMSp2xzNrA4237eAFp6cNJ3kocT3qLvH5LDcdZrjqfLhyTYUDBsflEF2nWcWUW9asyPtNDo9TzI9Z9j0MIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECI/PLF362WSEAgIIAASCBMguIWT1O5c0LbPy2H9iEN9emhGUI8Ny1rHlPXxFT/T2BU+/Q0cMY67XXvJ2OKOoFzVXsI1l7GG0kRdjzpH7FU7kMm+F7tcfDshJzxS4CPM6Hog0KAbkl8sV+fYxJ2llj7JPEQiFq4D+9cI2VUdA2M26kqmEP/6g4/VdSMChOtRtdBJoSCcaFluYYsafq8nRjcP4bD2mccZz8F5IV/EMf1CbCRaNTxIj/94QEiF5gbzRKfuL0HmukbZe4oBrEdzTgiaR6KsyUX6ql+Q5aL99Rmq3yRGe1HOytDHpQjw1bYuR5YcHNT17Ajtugax+rvQSeRZWDCDRPkSEMI3K/0S/8BKolqyPebvQWIa8PzUTXjfy8W+HnC3PcExg0/DfLuPFXy8iRdZwWJmP7F6wsw6P/PAiMGMpu0zK6APv60RFuhXKcRK6j05MYLQtnDz9XfdiAEC8oSykEI6jJAIvf//1nWc7+/8D0kTuX6ciE7aMoWvdUa4cH0aqJKy8XFKTgKlYKpQssZdXtigY9E78ziSoUJofOUg/V9kM6uhLan4ZLNZvJaqAVCmOg+0nV6AAAZrwXB8ysscHW3lpP0Po9zKFb5lnHfHSbKgDd8KKlifEuRhaJG9Vy7KZxQXH0qYIl7csqEdx24OMpP2RgyfUOj4w437dXWT2sPrLmSUr9m0Rhj2UcnUns3LYVjQ9LRT20ia7tQrLCwj5XczO5hJoT1H2eBKN+qTlpyF0Qvkz1SUOK1zDfgtAJlEGxkVyTOUTcTdbmfuiuvEMyaoOF4oBrhnJemxjqaY06ero8LWb2JnIqcfV3dpEEWObTX0VJGGha9NaYJL2LRarXUMCys1mizuyTAr5dcarZ+DG4CcVgdS49TkHJmgVeJN+h5Zbu54gPPSejOsZa6Y87Af5c1FXW7+BBvggkwTYNtB9zQDPEWV2hSRPSE09muTTmiR7XCRLTjNh1HEcLUwmwepR4SvX+qr7ai1UQa3yWwCpStDvpjQecXJycXldh2cnuZ9P+zmxODiWqf2MPwX7wJWMxi64nAFxv2yHgEPkxlkZdrjEY3iNhtmaC1VjVqWraIW9T0otk3urwVpjX3dyiGeCBGLHlB1aJ3Iyla8dopo/zwI1dZifcCz86PEM9cgyEg1U7Cvxb7Mp7ug/sNvIgY8k3PGBPTXglOP/zcz2n773nFzgvd5cb0N8VXQUOO1C7tBkHkKYUbYPC37/9XVa1xjT+EXG1G9vXkatjxHd2J92LlahxTcPrZbiLDtuNExcG2LLzZRrOaFCuH9Ofw7aJQ0v2GKeccUHuMeuxqTMo57ns/9aBJHUr6lm0U2NdvfpnSHdHORrdNE2VWxDtnJlbzDNyk67YgXIfe2I1N3xEAIRvAYgz3aysqkEVd1ITI9d8EJ6guWzZC73d92thXF04maQIZmXtNAXeoAH9Kz0LQ/48tgH6t+B86/KvF3YA1rfVQojAFpaV6KIQrOGd0LaW2KnaQxXf5y0hN94utHocBijcadoJofC2+Nrep5eXoV6st3Sd9800zM72MQ/Tp2Cyiw6QC3Md3H/LwQLLT7TpOvTcGT0NF+hGc1bQ+scTFP1W6NTJV65qHUdvZArUJcglT1+32bJkmazSRWrojHO9PHNMFUxJTAjBgkqhkiG9w0BCRUxFgQUid7Mgnu8Pk2hbHRVyWKaW1ZYyqAwMTAhMAkGBSsOAwIaBQAEFErOZ3BrTqwflhxdB1A/JbYMmxeYBAhnoeVwUeJCwQICCAA=";

        /// <summary>
        /// Kept so that Dispose removes exactly the certificate that was added.
        /// </summary>
        private readonly X509Certificate2 _cert;
        /// <summary>
        /// Kept so that Dispose can delete the persisted key container.
        /// </summary>
        private readonly RSACryptoServiceProvider _key;

        public TestCertificate()
        {
            _cert = new X509Certificate2(Convert.FromBase64String(PFX), "test", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(_cert);
            store.Close();
            // Mono's store keeps no private key on Add: it looks the key up in the key container
            // named by the hex SHA-256 of the certificate's tbsCertificate.
            _key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = KeyContainerName(_cert.RawData) });
            // Copies the full private RSA parameters into the named container. Setting
            // PersistKeyInCsp to true keeps them after the provider is released.
            _key.ImportParameters(((RSA)_cert.PrivateKey).ExportParameters(true));
            _key.PersistKeyInCsp = true;
        }

        public void Dispose()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(_cert);
            store.Close();
            // With persistence turned off first, Clear deletes the key container instead of
            // leaving the key behind.
            _key.PersistKeyInCsp = false;
            _key.Clear();
        }

        /// <summary>
        /// Hashes the tbsCertificate element of the certificate's DER encoding. The element's
        /// length is read from its header, so its bytes run from its tag through its content.
        /// </summary>
        private static string KeyContainerName(byte[] der)
        {
            // der: SEQUENCE { tbsCertificate, ... }; skip the outer tag and length
            int p = 1;
            // Skips the outer length. A short form (high bit clear) is one byte, and a long form
            // 0x8n is followed by n length bytes.
            p += (der[p] & 0x80) != 0 ? 1 + (der[p] & 0x7f) : 1;
            int start = p++;
            // Holds either the short-form length or, for a long form, the count of length bytes to
            // read.
            int len = der[p] & 0x7f;
            if ((der[p] & 0x80) != 0)
            {
                int n = len;
                len = 0;
                // Reads big-endian length bytes. Take outer 30 82 03 A1 then tbs 30 82 02 89: p
                // goes from 1 to 4, start is 4, the length bytes 02 89 give len 649, and p ends at
                // 7.
                for (int i = 1; i <= n; i++) len = len * 256 + der[p + i];
                p += n;
            }
            // p now sits on the first content byte. With the numbers above it is 8, so the tbs
            // array holds 8 - 4 + 649 = 653 bytes: tag, 3 length bytes and 649 content bytes.
            p++;
            var tbs = new byte[p - start + len];
            Array.Copy(der, start, tbs, 0, tbs.Length);
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(tbs)).Replace("-", "");
        }
    }
}
