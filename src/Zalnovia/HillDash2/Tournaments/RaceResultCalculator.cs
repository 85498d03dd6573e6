/*
 * Turns a race against one opponent into a score and packs it into a RaceResult, whose opted-in
 * properties Newtonsoft.Json can write out. CalculateRaceResult asks HasPlayerWonLevel for the
 * winner and then takes one of four bonus branches: faster finish, further distance, completion or
 * consolation. It multiplies that bonus by the updated win streak only on a win, and adds a
 * modifier term in every case.
 */
using System;
using Newtonsoft.Json;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Zalnovia.HillDash2.Tournaments {

  // A token to help check if the server-side calculations match the client-side calculations
  [JsonObject(MemberSerialization.OptIn)]
  public class RaceResult {
    public RaceResult(bool playerWon, int score, int coinBonus, int winStreak, int vehicleScoreModifier, int baseModifier, int total){
      this.playerWon = playerWon;
      this.score = score;
      this.coinBonus = coinBonus;
      this.winStreak = winStreak;
      this.vehicleScoreModifier = vehicleScoreModifier;
      this.baseModifier = baseModifier;
      this.total = total;
    }

    /// <summary>
    /// Only this property lacks JsonProperty, so opt-in serialization leaves it out of the JSON.
    /// </summary>
    public bool playerWon { get; private set; }
    /// <summary>
    /// Holds the branch bonus before coins, streak and modifiers are applied; total holds the final
    /// score.
    /// </summary>
    [@JsonProperty] public int score { get; private set; }
    [@JsonProperty] public int coinBonus { get; private set; }
    [@JsonProperty] public int winStreak { get; private set; }
    [@JsonProperty] public int vehicleScoreModifier { get; private set; }
    [@JsonProperty] public int baseModifier { get; private set; }
    [@JsonProperty] public int total { get; private set; }
  }

  /// <summary>
  /// Calculates the race result in INGAME currency, including coins, winstreaks and bonuses
  /// </summary>
  public class RaceResultCalculator {

    private float scoreTimeBonusMultiplier;
    private float scoreDistanceBonusMultiplier;
    private float scoreCoinBonusMultiplier;
    private float scoreCompletionBonusMultiplier;
    private int maxWinStreak;

    /// <summary>
    /// Most multipliers scale a percentage, but the coin multiplier scales the raw coin count, and
    /// maxWinStreak caps the streak used as the win multiplier.
    /// </summary>
    public RaceResultCalculator(float scoreTimeBonusMultiplier, float scoreDistanceBonusMultiplier, float scoreCoinBonusMultiplier, float scoreCompletionBonusMultiplier, int maxWinStreak){
      this.scoreTimeBonusMultiplier = scoreTimeBonusMultiplier;
      this.scoreDistanceBonusMultiplier = scoreDistanceBonusMultiplier;
      this.scoreCoinBonusMultiplier = scoreCoinBonusMultiplier;
      this.scoreCompletionBonusMultiplier = scoreCompletionBonusMultiplier;
      this.maxWinStreak = maxWinStreak;
    }
  
    public RaceResult CalculateRaceResult(int playerTime, int playerDistance, int opponentTime, int opponentDistance, int vehicleScoreModifier, int baseModifier, int coinCount, int winStreak, int levelDistance) {
      int timeBonusScore;
      int coinBonusScore = 0;
      int totalbeforewinstreak;
      bool playerFinished = playerDistance >= levelDistance;
      bool opponentFinished = opponentDistance >= levelDistance;
      float playerRaceTimeInSeconds = playerTime * 0.01f;
      float opponentRaceTimeInSeconds = opponentTime * 0.01f;

      bool playerWin = HasPlayerWonLevel(playerTime, playerDistance, playerFinished, opponentTime, opponentDistance, opponentFinished);

      if (playerWin) {
        // Example: opponent 5000 and player 4000 give (50-40)/50*100 = 20 percent, so a time
        // multiplier of 2 yields 40.
        if(opponentFinished){
          // Time bonus, you finished faster than your opponent
          float timeDifferencePercentage = (opponentRaceTimeInSeconds - playerRaceTimeInSeconds) / opponentRaceTimeInSeconds * 100f;
          timeBonusScore = (int)(timeDifferencePercentage * scoreTimeBonusMultiplier);
        }
        else{
          // Distance bonus, your opponent didnt finish and you got to a further distance than they did
          float distanceDifferencePercentage = (float)(playerDistance - opponentDistance) / (float)playerDistance * 100f;
          // The lead is measured against the player's own distance, so 800 against 600 gives 25
          // percent.
          timeBonusScore = (int)(distanceDifferencePercentage * scoreDistanceBonusMultiplier);  
        }

        coinBonusScore = (int)(coinCount * scoreCoinBonusMultiplier);

        // A win extends the incoming streak by one, up to maxWinStreak; with a cap of 0, only the
        // modifier term survives.
        winStreak = Math.Min(maxWinStreak, winStreak+1);

        totalbeforewinstreak = timeBonusScore + coinBonusScore;
      } 
      else{
        if (playerFinished) {
          // Completion bonus, player didnt beat their opponent but did finish
          float opponentRaceTimeInSeconds2 = opponentTime * 0.01f;
          float playerRaceTimeInSeconds2 = playerTime * 0.01f;
          // A finished loss means the opponent also finished no slower, so the ratio is at most 1;
          // opponent 4000 against player 5000 gives 80 percent.
          float opponentToPlayerTimeRatio2 = opponentRaceTimeInSeconds2 / playerRaceTimeInSeconds2;
          float percentageOffOpponentLead2 = opponentToPlayerTimeRatio2 * 100f;
          timeBonusScore = (int)(percentageOffOpponentLead2 * scoreCompletionBonusMultiplier);
        }
        else {
          // Consolation prize, player didnt finish the race
          float distancePercentage = ((float)playerDistance / (float)levelDistance) * 100;
          // The consolation is the plain share of the level covered, with no multiplier: 300 of
          // 1000 gives 30.
          timeBonusScore = (int)distancePercentage;
        }

        // A loss resets the reported streak, and the streak multiplier below is skipped.
        winStreak = 0;
        totalbeforewinstreak = timeBonusScore;
      }

      int modifiersSum = vehicleScoreModifier + baseModifier;
      // Both modifiers sum into one factor on the pre-streak total.
      int modifierScoreOnBase = totalbeforewinstreak * modifiersSum;

      
      int playerScoreWinstreakPhase = totalbeforewinstreak;

      if(playerWin){
        playerScoreWinstreakPhase *= winStreak;
      }

      // With a 40 time bonus, 10 coins at 1.5 for 15, a new streak of 3 and modifiers summing to
      // 3, the score is 55*3 + 55*3 = 330.
      int finalscore = playerScoreWinstreakPhase + modifierScoreOnBase;

      RaceResult rr = new RaceResult(playerWin,
                                     timeBonusScore,
                                     coinBonusScore,
                                     winStreak,
                                     vehicleScoreModifier,
                                     baseModifier,
                                     finalscore);

      
      return rr;
    }

    /// <summary>
    /// Ties lose: equal finish times, or equal distances when neither finished, both return false.
    /// </summary>
    private bool HasPlayerWonLevel(int playerTime, int distance, bool isPlayerFinished, int opponentTime, int opponentDistance, bool isOpponentFinished){
      // Player wins if
      if(isPlayerFinished != isOpponentFinished){
        // They have completed and their opponent has not
        return isPlayerFinished;
      }
      else if (isPlayerFinished) {
        // They have completed and their opponent has too but faster
        return playerTime < opponentTime;
      }
      else{
        // They both did not complete but they had a further distance than their opponent
        return distance > opponentDistance;
      }
    }
  }
}
