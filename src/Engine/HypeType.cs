/*
 * Names the hype effects; config keys are parsed into these names.
 */
namespace Engine
{
	public enum HypeType
	{
		RespinSingle,
		RespinAll,
		SuperSpin,
		SlowTease,
		AntPlusMinus,
	}
}
