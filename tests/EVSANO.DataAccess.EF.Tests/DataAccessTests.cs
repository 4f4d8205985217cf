/*
 * Tests the EF data layer against two backends. Identity seeding through PrepareDatabase runs on
 * an EF in-memory database. The data store, the token key and transactions each run on their own
 * SQLite in-memory connection. Because each SQLite test opens a separate connection, no data
 * carries over between those tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVSANO.DataAccess.EF.Extensions;
using EVSANO.DataAccess.EF.Impl;
using EVSANO.DataAccess.Interfaces;
using EVSANO.Security.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace EVSANO.DataAccess.EF.Tests
{
    public class DataAccessTests
    {
        private static ApplicationDbContext OpenSqlite()
        {
            // A SQLite :memory: database exists only while its connection is open, so the
            // connection is opened before the context takes it, and EnsureCreated then builds the
            // schema inside it.
            var connection = new SqliteConnection("DataSource=:memory:");
            connection.Open();
            var context = new ApplicationDbContext(new DbContextOptionsBuilder().UseSqlite(connection).Options);
            context.Database.EnsureCreated();
            return context;
        }

        [Fact]
        public async Task PrepareDatabaseSeedsAdminAndRestoresItsPasswordAndRole()
        {
            var provider = new ServiceCollection()
                .AddLogging()
                .AddDbContext<ApplicationDbContext>(options => options.UseInMemoryDatabase("prepare"))
                .AddIdentityCore<ApplicationUser>().AddRoles<IdentityRole>().AddEntityFrameworkStores<ApplicationDbContext>()
                .Services.BuildServiceProvider();
            // The password check after re-seeding expects this value, so seeding takes the admin
            // password from this variable.
            Environment.SetEnvironmentVariable("EVSANO_ADMIN_PASSWORD", "S3cret-pw");
            // Each call opens a fresh scope, so the manager and its context read the current
            // database rather than entities tracked earlier.
            UserManager<ApplicationUser> Users() => provider.CreateScope().ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

            WebHostExtensions.PrepareDatabase<ApplicationDbContext>(provider.CreateScope());
            var users = Users();
            var admin = await users.FindByNameAsync("admin@mail.example");
            Assert.True(await users.IsInRoleAsync(admin, "ADMIN"));
            // Strip the password and the role, so that the second PrepareDatabase run has to
            // restore both on a user that already exists.
            await users.RemovePasswordAsync(admin);
            await users.RemoveFromRoleAsync(admin, "ADMIN");

            // The second run passes an explicit role list, and the assertions below show it
            // creates both roles while the admin still gets ADMIN.
            WebHostExtensions.PrepareDatabase<ApplicationDbContext>(provider.CreateScope(), new List<string> { "ADMIN", "USER" });
            users = Users();
            admin = await users.FindByNameAsync("admin@mail.example");
            Assert.True(await users.CheckPasswordAsync(admin, "S3cret-pw"));
            Assert.True(await users.IsInRoleAsync(admin, "ADMIN"));
            var roles = provider.CreateScope().ServiceProvider.GetRequiredService<ApplicationDbContext>().Roles.Select(x => x.Name);
            // The comparison ignores order and expects exactly two roles, so the second run added
            // USER without duplicating ADMIN.
            Assert.Equal(new[] { "ADMIN", "USER" }, roles.OrderBy(x => x));
        }

        [Fact]
        public void TwoFactorTokensAreKeyedByUserAndPurpose()
        {
            using (var context = OpenSqlite())
            {
                // The same user with two purposes gives two distinct key pairs, so both rows are
                // saved.
                context.TwoFactorTokens.AddRange(new TwoFactorToken { UserId = "u", Purpose = "login" }, new TwoFactorToken { UserId = "u", Purpose = "reset" });
                context.SaveChanges();
                // Clearing tracked entities lets the third add reach the database; otherwise EF
                // would reject the repeated key in the change tracker before any insert.
                context.ChangeTracker.Clear();
                Assert.Equal(2, context.TwoFactorTokens.Count());
                context.TwoFactorTokens.Add(new TwoFactorToken { UserId = "u", Purpose = "login" });
                // Repeating user u with purpose login collides with the stored composite key, so
                // the insert fails.
                Assert.Throws<DbUpdateException>(() => context.SaveChanges());
            }
        }

        [Fact]
        public async Task DataStoreCreatesFindsUpdatesListsAndDeletes()
        {
            using (var context = OpenSqlite())
            {
                IDataStore store = new EfDataStore(context);
                var first = new RefreshToken();
                var second = new RefreshToken();
                // CreateAsync fills in the generated Id and stamps both times; the checks below
                // depend on this.
                await store.CreateAsync(first);
                await store.CreateAsync(second);
                Assert.Same(first, await store.GetAsync<RefreshToken, int>(first.Id));
                // In a fresh table the ids are 1 and 2, so 3 is absent, and GetAsync returns null
                // instead of throwing.
                Assert.Null(await store.GetAsync<RefreshToken, int>(second.Id + 1));

                var created = first.ChangedTime;
                Assert.NotEqual(default, first.CreationTime);
                Assert.NotEqual(default, created);
                await store.UpdateAsync(first);
                // UpdateAsync has to move ChangedTime to a later value.
                Assert.True(first.ChangedTime > created);

                // Listing by runtime type returns both tokens, seen through IEntity.
                Assert.Equal(2, store.GetAllByType<IEntity>(typeof(RefreshToken)).Count());
                await store.DeleteAsync(first);
                Assert.Equal(second.Id, Assert.Single(store.GetAll<RefreshToken>()).Id);
            }
        }

        [Fact]
        public async Task TransactionKeepsCommittedAndDropsRolledBack()
        {
            using (var context = OpenSqlite())
            {
                IDataStore store = new EfDataStore(context);
                var kept = new RefreshToken();
                // The wrapper exposes the EF transaction through the data-access interface, and
                // CreateAsync runs inside it because both use this context's connection.
                IDataTransaction transaction = new EfDataTransactionWrapper(context.Database.BeginTransaction());
                await store.CreateAsync(kept);
                transaction.Commit();

                transaction = new EfDataTransactionWrapper(context.Database.BeginTransaction());
                await store.CreateAsync(new RefreshToken());
                // Rollback discards the second insert, so only the committed token remains.
                transaction.Rollback();
                Assert.Equal(kept.Id, Assert.Single(store.GetAll<RefreshToken>()).Id);
            }
        }
    }
}
