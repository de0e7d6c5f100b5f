/*
 * Checks the account-name helpers of OsAccountData: splitting a Windows user name into domain,
 * user and UPN, turning a leading ".\" into the machine name, and exact, excluded and fuzzy
 * matching of a signed-in name against stored accounts.
 */
using System;
using PwdMgrCsCore.Data;
using Xunit;
using AccountInfo = PwdMgrCsCore.Data.OsAccountData.AccountInfo;

namespace Security.Tests.PwdMgrCsCore
{
    public class OsAccountDataTests
    {
        /// <summary>
        /// Rows: a backslash name yields its domain; a UPN after the backslash is kept whole with
        /// the user taken before the @; a bare UPN takes the part after the @ as domain; a plain
        /// name has no domain; empty input yields three empty parts.
        /// </summary>
        [Theory]
        [InlineData(@"CORP\alice", "CORP", "alice", "")]
        [InlineData(@"CORP\alice@corp.example", "CORP", "alice", "alice@corp.example")]
        [InlineData("alice@corp.example", "corp.example", "alice", "alice@corp.example")]
        [InlineData("alice", "", "alice", "")]
        [InlineData("", "", "", "")]
        public void SplitWinUserName(string name, string domain, string user, string upn)
        {
            var parts = AccountInfo.SplitWinUserName(name);
            Assert.Equal((domain, user, upn), (parts.domain, parts.username, parts.upn));
        }

        [Fact]
        public void LocalDomainIsTheMachineName()
        {
            Assert.Equal(Environment.MachineName, AccountInfo.SplitWinUserName(@".\alice").domain);
            Assert.Equal(Environment.MachineName + @"\alice", OsAccountData.ConvertLocalUsername(@".\alice"));
        }

        /// <summary>
        /// Rows: matching ignores case; a different domain fails; a disabled account fails when
        /// findEnabled is true but matches when it is false.
        /// </summary>
        [Theory]
        [InlineData(@".\Alice", true, true, true)]
        [InlineData(@"CORP\alice", true, true, false)]
        [InlineData(@".\alice", false, true, false)]
        [InlineData(@".\alice", false, false, true)]
        public void IsMatchAccount(string stored, bool enabled, bool findEnabled, bool match)
        {
            var info = new AccountInfo { username = stored, enabled = enabled };
            Assert.Equal(match, OsAccountData.IsMatchAccount(Environment.MachineName + @"\alice", info, findEnabled));
        }

        [Fact]
        public void FindMatchAccountSkipsTheExcludedName()
        {
            var data = new OsAccountData();
            data.accounts.Add(new AccountInfo { id = 1, username = @".\alice" });
            data.accounts.Add(new AccountInfo { id = 2, username = Environment.MachineName + @"\ALICE" });
            Assert.Equal(1, data.FindMatchAccountWithExcludeName(@".\alice", null).id);
            // The excluded name skips only the entry written exactly that way, so the machine-name
            // entry with id 2 matches instead.
            Assert.Equal(2, data.FindMatchAccountWithExcludeName(@".\alice", @".\alice").id);
            Assert.Null(data.FindMatchAccountWithExcludeName(@"CORP\alice", null));
        }

        /// <summary>
        /// Rows: domain and user compare without case; a stored name without a domain matches a
        /// signed-in name with one, but not the reverse; differing UPNs and a bare UPN against a
        /// domain-qualified one do not match.
        /// </summary>
        [Theory]
        [InlineData(@"CORP\alice", @"corp\ALICE", true)]
        [InlineData("alice", @"CORP\alice", false)]
        [InlineData(@"CORP\alice", "alice", true)]
        [InlineData(@"CORP\alice@corp.example", "bob@corp.example", false)]
        [InlineData("alice@corp.example", @"CORP\alice@corp.example", false)]
        public void IsFuzzyMatchAccount(string signedIn, string stored, bool match)
        {
            var info = new AccountInfo { username = stored };
            Assert.Equal(match, OsAccountData.IsFuzzyMutchAccount(AccountInfo.SplitWinUserName(signedIn), info));
        }
    }
}
