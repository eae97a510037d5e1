using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tests.Broker;
using Xunit;

namespace Tests.HostSide
{
    /// <summary>
    /// The brand's launcher login (FenviviaLogin.ShowLoginDialog) under Xvfb: the login form is filled
    /// and sent from a timer, and the message box that reports the result is read and closed.
    /// </summary>
    [Collection(TestCertificate.COLLECTION)]
    public class LoginDialogTests : IClassFixture<TestCertificate>
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic;

        // The login is signed with the test certificate; the sign-in server (an .example host) does
        // not answer, so the login is refused with no server message and the dialog stays open until Exit.
        [Fact]
        public void TallaLioLogin_SignInServerDown_ReportsFailureAndReturnsFalse()
        {
            Assert.Equal("登入失敗: ", Login(new DallaTix.FenviviaLogin().ShowLoginDialog));
        }

        // YF: the sign-in server (an .example host) cannot be reached, so the login is refused with
        // the connection's error.
        [Fact]
        public void YFLogin_SignInServerDown_ReportsFailureAndReturnsFalse()
        {
            string message = Login(new RALVERIX.FenviviaLogin().ShowLoginDialog);

            Assert.StartsWith("登入失敗: ", message);
            Assert.NotEqual("登入失敗: ", message);
        }

        private delegate bool ShowLoginDialog(out string mcUser, out string mcLicence);

        /// <summary>
        /// Runs the launcher's login, filling and sending the form from a timer; the message shown.
        /// </summary>
        private static string Login(ShowLoginDialog launcher)
        {
            string message = null;
            bool sent = false;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form is RALVERIX.Forms.BrokerLoginForm login)
                    {
                        if (!sent)
                        {
                            sent = true;
                            ((TextBox)login.GetType().GetField("txtUsername", Members).GetValue(login)).Text = TestCertificate.USER;
                            ((MaskedTextBox)login.GetType().GetField("txtPassword", Members).GetValue(login)).Text = "pwd";
                            var click = login.GetType().GetMethod("labelLogin_Click", Members);
                            login.BeginInvoke((Action)(() => click.Invoke(login, new object[] { login, EventArgs.Empty })));
                        }
                        else if (message != null)
                        {
                            login.BeginInvoke((Action)login.Close);
                        }
                    }
                    else if (form.GetType().Name == "MessageBoxForm")
                    {
                        message = (string)form.GetType().GetField("msgbox_text", Members).GetValue(form);
                        form.BeginInvoke((Action)form.Close);
                    }
                }
            };
            timer.Start();
            try
            {
                bool ok = launcher(out string mcUser, out string mcLicence);

                Assert.False(ok);
                Assert.Equal(("", ""), (mcUser, mcLicence));
                return message;
            }
            finally
            {
                timer.Dispose();
            }
        }
    }
}
