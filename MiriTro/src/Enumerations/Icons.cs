/*
 * Named icon codes with explicit values and no zero member.
 */
namespace MiriTro.Enumerations
{
    public enum Icons
    {
        Plane = 10062,
        CoinStack = 8384,
        Calendar_CircleRed = 10028
    }
}
