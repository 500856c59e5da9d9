/*
 * Covers the provider's name/value variables, the tracker that lets a user action count once, and
 * how the mapper's Transaction behaves on a failed commit and on delete. Stored rows are checked
 * through the provider's getters, and the tracker is checked by counting sf_ActionsTracker rows
 * with Host.Sql.
 */
using System;
using Nolics.ORMapper.Base;
using Telerik.Security.Data;
using Xunit;

namespace Telerik.Security.Tests
{
    public class VariableAndActionTests
    {
        private readonly DefaultSecurityProvider provider = Host.Fresh("Security");

        /// <summary>
        /// Stores one Editors row with Grant 1, loads it back and joins it to tran, so later field
        /// changes on the returned object are written only when tran commits.
        /// </summary>
        private Permission JoinStoredPermission(Item item, Transaction tran)
        {
            provider.SetPermissions(item, 1, 0, "AppRoles", "Editors");
            Permission permission = (Permission)provider.GetPermission(item, "AppRoles", "editors");
            tran.Join(permission);
            return permission;
        }

        [Fact]
        public void VariablesAreKeptPerApplicationAndGlobally()
        {
            DefaultSecurityProvider other = Host.Start("Security", "/other");
            provider.SetVariable("Theme", "Blue");
            provider.SetVariable("Theme", "Green");
            // The third argument writes the variable as global rather than to the "/other"
            // application.
            other.SetVariable("Theme", "Red", true);

            Assert.Equal("Green", provider.GetVariable("Theme"));
            // A variable missing for the application reads as an empty string, and the first
            // provider's value is not seen from "/other".
            Assert.Equal("", other.GetVariable("Theme"));
            Assert.Equal("Red", provider.GetVariable("Theme", true));
        }

        [Fact]
        public void AnActionIsValidOncePerIdentity()
        {
            Guid item = Guid.NewGuid();

            Assert.True(provider.ValidateAndTrackUserAction(item, "Vote", "alice", false));
            // The second call for the same item, action and identity finds the tracked row and
            // returns false. Another identity is a separate entry.
            Assert.False(provider.ValidateAndTrackUserAction(item, "Vote", "alice", false));
            Assert.True(provider.ValidateAndTrackUserAction(item, "Vote", "bob", false));
            Assert.Equal(2L, Host.Sql("Security", "select count(*) from sf_ActionsTracker"));
        }

        [Fact]
        public void SkipTrackingAnswersWithoutRecording()
        {
            Guid item = Guid.NewGuid();

            // With the last argument true, the answer is true and no row is written, so a repeat
            // is not refused.
            Assert.True(provider.ValidateAndTrackUserAction(item, "Vote", "alice", true));
            Assert.True(provider.ValidateAndTrackUserAction(item, "Vote", "alice", true));
            Assert.Equal(0L, Host.Sql("Security", "select count(*) from sf_ActionsTracker"));
        }

        [Fact]
        public void AFailedCommitWritesNothingAndRestoresTheFields()
        {
            Item item = new Item();
            Transaction tran = new Transaction();
            Permission permission = JoinStoredPermission(item, tran);
            permission.Grant = 7;
            permission.Role = new string('r', 251);

            // The commit throws on the overlong role and puts the joined object's Role and Grant
            // back to their stored values, so the database row still holds 1.
            Assert.Throws<LengthException>(() => tran.Commit());
            Assert.Equal("editors", permission.Role);
            Assert.Equal(1, permission.Grant);
            Assert.Equal(1, provider.GetPermission(item, "AppRoles", "editors").Grant);
            // An action name of 51 characters is over its column's length, so nothing is tracked.
            Assert.Throws<LengthException>(() => provider.ValidateAndTrackUserAction(item.ID, new string('a', 51), "alice", false));
            Assert.Equal(0L, Host.Sql("Security", "select count(*) from sf_ActionsTracker"));

            // The second row of a role given twice breaks the key while writing; the first is rolled back.
            Item other = new Item();
            // Editors and editors both lower-case to the same role, which is why the two names
            // collide.
            Assert.ThrowsAny<Exception>(() => provider.SetPermissions(other, 1, 0, "AppRoles", "Editors", "editors"));
            Assert.Empty(provider.GetPermissions(other, ""));
        }

        [Fact]
        public void DeleteRemovesTheRowAtCommit()
        {
            Item item = new Item();
            Transaction tran = new Transaction();
            Permission permission = JoinStoredPermission(item, tran);
            // Delete only marks the joined object, and the row goes when tran commits.
            permission.Delete();
            tran.Commit();

            Assert.Null(provider.GetPermission(item, "AppRoles", "editors"));
        }
    }
}
