/// <summary>
/// Shows a three-line account-not-authorized warning, setting its text after the base class
/// finishes post-loading.
/// </summary>
public class BadPurchaseMenu : WarningBaseMenu
{
	static string[] badPurchaseStr = {"Account not authorized",
		"for purchases.",
		"Please use different account."};
	
	public BadPurchaseMenu() : base()
	{
	}
	
	public override void PostLoad()
	{
		base.PostLoad();
		warningStr = badPurchaseStr;
	}
}
