using System.IO;

namespace Engine
{
	/// <summary>The config of a bonus that can pay the machine's progressive jackpots (Pyramid, MegaWheel, TripleWheel).</summary>
	public class ProgressiveJackpotsConfig : BonusBaseConfig
	{
		public ProgressiveJackpotsConfig(Stream stream)
			: base(stream)
		{
		}
	}
}
