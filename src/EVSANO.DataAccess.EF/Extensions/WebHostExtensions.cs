/*
 * Brings the database to a usable state at startup. It applies migrations, or builds the schema
 * when the in-memory provider is used, then inserts any missing roles and makes sure an admin
 * account exists with a password and the ADMIN role. Async Identity calls are blocked on
 * synchronously, and the scope passed in is disposed when the method returns.
 */
using EVSANO.Security;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using EVSANO.Security.Entities;

namespace EVSANO.DataAccess.EF.Extensions
{
    public static class WebHostExtensions
    {
        private const string AdminName = "admin@mail.example";
        /// <summary>
        /// Read from the environment on each access, so whatever value is set when a password is
        /// added is the one used.
        /// </summary>
        private static string AdminPassword => System.Environment.GetEnvironmentVariable("EVSANO_ADMIN_PASSWORD");
        
        public static void PrepareDatabase<T>(IServiceScope scope, List<string> roles = null) where T : ApplicationDbContext
        {
            // A null list means every role that BaseRoles reports.
            if (roles == null)
                roles = new BaseRoles().GetAllRoles();
            using (var serviceScope = scope)
            {
                var context = serviceScope.ServiceProvider.GetRequiredService<T>();
                // Migrations need a relational provider, so with the in-memory provider
                // EnsureCreated builds the schema straight from the model instead.
                if (context.Database.ProviderName != "Microsoft.EntityFrameworkCore.InMemory")
                    context.Database.Migrate();
                else
                    context.Database.EnsureCreated();

                var userManager = serviceScope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
                var allRoles = context.Roles.AsQueryable().Select(x => x.Name).ToList();
                // Only names not already stored are added, compared case-sensitively. For example,
                // roles [ADMIN, USER] with ADMIN stored give a delta of [USER]. Each role is saved
                // as it is added.
                var delta = roles.Except(allRoles);
                foreach (var item in delta)
                {
                    // The normalized name is the raw name, so lookups by normalized name match
                    // only if the name is already in its normalized form.
                    context.Roles.Add(new IdentityRole {Name = item, NormalizedName = item});
                    context.SaveChanges();
                }

                // An existing admin is repaired, not recreated: a password is added only if it has
                // none and the role only if missing, so repeated startups change nothing.
                var admin = userManager.FindByNameAsync(AdminName).Result;
                if (admin == null)
                {
                    admin = new ApplicationUser
                    {
                        UserName = AdminName,
                        FirstName = AdminName,
                        LastName = AdminName,
                        DisplayName = AdminName,
                        Patronymic = AdminName,
                        Email = AdminName,
                        CreationTime = System.DateTime.Now
                    };

                    userManager.CreateAsync(admin).Wait();
                    userManager.AddPasswordAsync(admin, AdminPassword).Wait();
                    // This relies on a role named ADMIN already being in the roles table from the
                    // loop above.
                    userManager.AddToRoleAsync(admin, "ADMIN").Wait();
                }
                else
                {
                    if (!userManager.HasPasswordAsync(admin).Result)
                    {
                        userManager.AddPasswordAsync(admin, AdminPassword).Wait();
                    }

                    if (!userManager.IsInRoleAsync(admin, "ADMIN").Result)
                    {
                        userManager.AddToRoleAsync(admin, "ADMIN").Wait();
                    }
                }
            }
        }
    }
}
