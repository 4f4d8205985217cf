/*
 * Extends the ASP.NET Core Identity EF context for ApplicationUser with sets for refresh tokens
 * and two-factor tokens, and gives two-factor tokens a composite key.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using EVSANO.Security.Entities;

namespace EVSANO.DataAccess.EF
{
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        
        public ApplicationDbContext(DbContextOptions options)
            : base(options)
        { }

        public ApplicationDbContext() { }

        public DbSet<RefreshToken> RefreshTokens { get; set; }

        public DbSet<TwoFactorToken> TwoFactorTokens { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // The base call must run first so the Identity tables are configured. The composite
            // key allows one token per user and purpose, so a second insert for the same pair
            // conflicts.
            modelBuilder.Entity<TwoFactorToken>().HasKey(c => new { c.UserId, c.Purpose });
        }
    }
}
