/*
 * Pairs a user id with a purpose; the tests show that both together form the key.
 */
namespace EVSANO.Security.Entities
{
    public class TwoFactorToken
    {
        public string UserId { get; set; }

        public string Purpose { get; set; }
    }
}
