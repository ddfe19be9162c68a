/*
 * A single parameterless Initialize call for types that need setup.
 */
namespace DRATEREX.Base
{
	public interface IDPBaseInitializable
	{
		void Initialize();
	}
}
