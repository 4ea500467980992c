// Stand-in for the app store's in-app purchases, which can't be reached here: every purchase
// answers unpaid. Only a test's own call may set paid.
public static class AppStore
{
    internal static bool paid;

    /// <summary>
    /// True when the product is paid for.
    /// </summary>
    public static bool Buy(string productId)
    {
        return paid;
    }
}
