using System;
using System.Media;
using System.Windows;

namespace Ixtelin.Evnelia.Services
{
	public enum SoundType
	{
		ButtonClick,
		ButtonEnter,
	}

	public static class PlaySoundService
	{
		/// <summary>
		/// The sound an element plays when clicked; a button plays ButtonClick unless it sets another.
		/// </summary>
		public static readonly DependencyProperty SoundTypeProperty = DependencyProperty.RegisterAttached("SoundType", typeof(SoundType), typeof(PlaySoundService), new PropertyMetadata(SoundType.ButtonClick));

		public static SoundType GetSoundType(DependencyObject element)
		{
			return (SoundType)element.GetValue(SoundTypeProperty);
		}

		public static void PlaySoundAsync(SoundType sound)
		{
			Uri uri = new Uri(string.Format("pack://application:,,,/src/Resources/Sounds/{0}.wav", sound));
			new SoundPlayer(Application.GetResourceStream(uri).Stream).Play();
		}
	}
}
