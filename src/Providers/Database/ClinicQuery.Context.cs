/*
 * Keeps the database context that the clinic queries read from, supplied once through the
 * constructor.
 */
namespace WelleVia.Providers.Database
{
	public partial class ClinicQuery : IClinicQuery {
		private readonly EF6Model.Superplus.SuperplusDB superplus;

		public ClinicQuery(EF6Model.Superplus.SuperplusDB superplus)
		{
			// A null context fails here at construction rather than later, inside a query.
			this.superplus = superplus ?? throw new System.ArgumentNullException(nameof(superplus));
		}
	}
}
