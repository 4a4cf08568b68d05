namespace Carbon.Localization.Core
{
	/// <summary>
	/// A source of localization that can be modified.
	/// </summary>
	public interface ILocalizationModifier
	{
	}
}
