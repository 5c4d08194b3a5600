/*
 * Simulated purchase outcomes; Count comes last, so its value, 4, equals the number of real
 * outcomes.
 */
namespace JalbeVio
{
    public enum ETestPurchase
    {
        Purchased = 0,
        Canceled,
        Refunded,
        Unavailable,

        Count
    }
}
