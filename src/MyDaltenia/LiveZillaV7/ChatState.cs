/*
 * Six named states; no values are assigned, so INIT is 0.
 */
namespace LiveZillaV7
{
    public enum ChatState
	{
		INIT,
		GETFIELDS,
		Loading,
		Chat,
		GetFieldsStart,
		LoadingStart
	}
}
