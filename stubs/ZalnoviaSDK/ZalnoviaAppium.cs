// Stand-in for ZalnoviaAppium (the maker's SDK: the hook for test automation with Appium): the game only creates it; no automation drives it.
/// <summary>
/// The test-automation hook, with no automation attached.
/// </summary>
public class ZalnoviaAppium : ZalnoviaService<ZalnoviaAppium>
{
}
