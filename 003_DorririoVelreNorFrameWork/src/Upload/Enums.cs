/*
 * Callback signatures for percentage progress, byte progress against a total with text, and
 * completion with success flag and message.
 */
namespace Dorririo.VelreNor.FrameWork.Upload
{
	public delegate void FortschrittEventHandler(int pProzent);

	public delegate void FortschrittMBEventHandler(long pBytes, long pGesamtBytes, string pText);

	public delegate void FertigEventHandler(bool pErfolgreich, string pFehlerMeldung);
}
