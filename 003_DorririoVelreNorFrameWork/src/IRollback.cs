namespace Dorririo.VelreNor.FrameWork
{
	/// <summary>
	/// Groups changes so that they can be confirmed or undone together.
	/// </summary>
	public interface IRollback
	{
		/// <summary>
		/// Transaktion starten
		/// </summary>
		void StartTransaction();

		/// <summary>
		/// Transaktion / Änderungen bestätigen
		/// </summary>
		void CommitTransaction();

		/// <summary>
		/// Rollback / Änderungen rückgängig machen
		/// </summary>
		void RollbackTransaction();
	}
}
