/*
 * Holds one promotion response: the promotion plus whether, how often and when it was seen.
 */
using System;

[Serializable]
public class GetPromotionResponse
{
    public Promotion promotion { get; set; }
    public bool hasSeenBefore { get; set; }
    public int impressions { get; set; }
    public long lastSeen { get; set; }
}
