/*
 * Wrapper holding a single Forms description, which is null until set.
 */
namespace MiriTro.ServerModels
{
	public class FormData
	{
		public Forms Forms { get; set; }

		public FormData() { }
	}
}
