// The config of one package module; PurchasePackageFactory builds the module by the object's type.
public interface IModuleDataObject
{
}
