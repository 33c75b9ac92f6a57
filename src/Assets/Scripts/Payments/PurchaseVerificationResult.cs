// The answer of a purchase receipt check.
public enum PurchaseVerificationResult
{
	Unknown,
	Fake,
	Real
}
