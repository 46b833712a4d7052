/*
 * Tip view model whose Close only raises CloseTip, so its listeners decide what closing does.
 */
using System;

namespace Ixtelin.Evnelia.ViewModel.Community
{
	public class VMShareFileBalloonTip
	{
		public event EventHandler CloseTip;

		public string ShareFileTip { get; set; }

		public void Close()
		{
			CloseTip?.Invoke(this, EventArgs.Empty);
		}
	}
}
