/// <summary>
/// A screen that is opened with data: the data it receives stays in m_data until other data comes; a
/// refresh without data keeps it.
/// </summary>
public class ZalnoviaScreenBase<TData> : ZalnoviaScreenBase where TData : class
{
	protected TData m_data;

	protected bool HasData
	{
		get { return m_data != null; }
	}

	public override void RefreshContent(object payload)
	{
		TData data = payload as TData;
		if (data != null)
		{
			m_data = data;
		}
		base.RefreshContent(payload);
	}
}
