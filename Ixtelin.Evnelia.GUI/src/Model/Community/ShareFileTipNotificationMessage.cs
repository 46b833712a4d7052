/*
 * A message holding one string property named ShareFileTip.
 */
namespace Ixtelin.Evnelia.Model.Community
{
	public class ShareFileTipNotificationMessage
	{
		public string ShareFileTip { get; set; }
	}
}
