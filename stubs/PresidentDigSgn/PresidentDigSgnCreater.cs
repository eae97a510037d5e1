// Stand-in for the PresidentDigSgn signing component (PresidentDigSgnCreater) that TelmeTro creates
// for each account. It builds on Core.BaseBroker.DefaultDigSgnCreater, so it is compiled into the
// program library (MCTP.csproj), not into Stubs.csproj. It signs with the certificate in the current
// user's store whose subject holds the log-on user ID, and fails when there is none.
using Core.BaseBroker;

namespace PresidentDigSgn
{
    public class PresidentDigSgnCreater : DefaultDigSgnCreater
    {
        public override bool CreateSigner(string subjectName, string userid, AccRec accRec, out string msg)
        {
            return base.CreateSigner("", userid, accRec, out msg);
        }
    }
}
