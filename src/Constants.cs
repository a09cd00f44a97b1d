/// <summary>
/// Holds the game-wide tunable values: coin rewards, the goal count that ends a match, the turn
/// length, service identifiers, and data for three purchase packets. The packets are indexed 1 to
/// 3, each with a coin amount, a label, a price string and a store product id. Match uses
/// MATCH_JOIN_COIN twice over as the match pot and win reward, and MATCH_MAX_GOAL to end a match.
/// All fields are static but not const, so they can be reassigned at runtime.
/// </summary>
public static class Constants
{
    public static int REWARD_AD_COIN = 100;
    public static int FIRST_SIGNIN_COIN = 500;
    public static int MATCH_JOIN_COIN = 50;
    public static int DAILY_EARN_COIN = 250;

    public static int MATCH_MAX_GOAL = 3;
    public static float USER_TIME = 15;

    public static string ADMOB_INTERSTITIAL_ID = "YOUR_ADMOB_INTERSTITIAL_ID";
    public static string ADMOB_REWARD_ID = "YOUR_ADMOB_REWARD_ID";
    public static string ONESIGNAL_PROJECT_ID = "YOUR_ONESIGNAL_PROJECT_ID";
    public static string FACEBOOK_URL = "https://www.facebook.com";

    public static int PURCHASE_1_COIN = 1000;
    public static int PURCHASE_2_COIN = 5000;
    public static int PURCHASE_3_COIN = 20000;

    public static string PURCHASE_1_CREDIT_INFO = "1000 Credit";
    public static string PURCHASE_2_CREDIT_INFO = "5000 Credit";
    public static string PURCHASE_3_CREDIT_INFO = "20000 Credit";

    public static string PURCHASE_1_COIN_PRICE = "0.99$";
    public static string PURCHASE_2_COIN_PRICE = "1.99$";
    public static string PURCHASE_3_COIN_PRICE = "2.99$";

    public static string IAP_PACKET1_ID = "packet1";
    public static string IAP_PACKET2_ID = "packet2";
    public static string IAP_PACKET3_ID = "packet3";
}
