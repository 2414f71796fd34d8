/*
 * Abstract Form subclass for other forms to derive from; adds only an empty constructor.
 */
#nullable enable

namespace ZaldaFen.HttpHandlers.Businesses.Business {
	internal abstract class VueForm : Form {
		/// <summary>
		/// Protected, so only subclasses can call it.
		/// </summary>
		protected VueForm() {

		}
	}
}
