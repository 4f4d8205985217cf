/*
 * Builds a service container with an EF in-memory database, Identity users and roles, and the EF
 * data store, then seeds it through PrepareDatabase. It then prints the seeded admin with its
 * roles, creates two refresh tokens and lists each one's Id and creation time.
 */
using System;
using System.Threading.Tasks;
using EVSANO.DataAccess.EF;
using EVSANO.DataAccess.EF.Extensions;
using EVSANO.DataAccess.EF.Impl;
using EVSANO.DataAccess.Interfaces;
using EVSANO.Security.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace EVSANO.Example
{
    public static class Program
    {
        public static async Task Main()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            // The in-memory store is named, so every context this container builds shares one
            // database, and the later scope sees what seeding wrote.
            services.AddDbContext<ApplicationDbContext>(options => options.UseInMemoryDatabase("EVSANO"));
            services.AddIdentityCore<ApplicationUser>().AddRoles<IdentityRole>().AddEntityFrameworkStores<ApplicationDbContext>();
            services.AddScoped<IDataStore, EfDataStore>();
            var provider = services.BuildServiceProvider();

            WebHostExtensions.PrepareDatabase<ApplicationDbContext>(provider.CreateScope());

            using (var scope = provider.CreateScope())
            {
                var userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
                // This is the account name that PrepareDatabase seeds, as the tests check.
                var admin = await userManager.FindByNameAsync("admin@mail.example");
                Console.WriteLine($"{admin.UserName}: {string.Join(", ", await userManager.GetRolesAsync(admin))}");

                var store = scope.ServiceProvider.GetRequiredService<IDataStore>();
                await store.CreateAsync(new RefreshToken());
                await store.CreateAsync(new RefreshToken());
                foreach (var token in store.GetAll<RefreshToken>())
                    Console.WriteLine($"RefreshToken {token.Id}: {token.CreationTime:O}");
            }
        }
    }
}
