/*
 * Pairs a compressed byte payload with a permission map keyed by integer.
 */
using System.Collections.Generic;
using MiriTro.Enumerations;

namespace MiriTro.ServerModels
{
	public class FormDataPermissions
	{
		public byte[] CompressedData { get; set; }

		public Dictionary<int, ObjectPermissions> Permissions { get; set; }

		public FormDataPermissions() { }
	}
}
