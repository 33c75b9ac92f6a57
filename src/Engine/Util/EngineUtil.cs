// The namespace Engine.Util: game files import it (`using Engine.Util;`, e.g. MachineOperation.cs)
// while the helpers they call live in the global static class Util. It declares no types.
namespace Engine.Util
{
}
