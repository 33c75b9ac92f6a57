// The config of the currency a package grants, scaled from the package's base value.
public interface ICurrencyDataObject : IModuleDataObject
{
	float BaseScaleFactor { get; set; }
}
