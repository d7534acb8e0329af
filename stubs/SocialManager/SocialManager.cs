// Stand-in for the sign-in services (Facebook, VK): nobody is signed in and sign-in is refused, unless a test's own
// call (signInForTest) signs a user in; then the calls answer from that user's data and record the messages sent.
using System.Collections.Generic;

public static class SocialManager
{
    public delegate void socialDelegate(bool isSuccess, string data);

    class User
    {
        public string name;
        public string friends;
    }

    static Dictionary<string, User> allowed = new Dictionary<string, User>();
    static Dictionary<string, User> signedIn = new Dictionary<string, User>();
    public static List<string> sent = new List<string>();

    // for tests only: the next sign-in to the network ("fb" or "vk") succeeds as this user; friends is the VK friends JSON
    public static void signInForTest(string network, string userName, string friends)
    {
        allowed[network] = new User() { name = userName, friends = friends };
    }

    static void login(string network, socialDelegate del)
    {
        if (allowed.ContainsKey(network))
        {
            signedIn[network] = allowed[network];
            del(true, signedIn[network].name);
        }
        else
        {
            del(false, "sign-in refused");
        }
    }

    static void answer(string network, socialDelegate del, string data)
    {
        del(signedIn.ContainsKey(network), signedIn.ContainsKey(network) ? data : string.Empty);
    }

    public static bool isfbLogin() { return signedIn.ContainsKey("fb"); }
    public static bool isvkLogin() { return signedIn.ContainsKey("vk"); }
    public static void fbLogin(socialDelegate del) { login("fb", del); }
    public static void vkLogin(socialDelegate del) { login("vk", del); }

    public static void fbGetUserName(socialDelegate del)
    {
        answer("fb", del, isfbLogin() ? signedIn["fb"].name : string.Empty);
    }

    public static void vkGetUserName(socialDelegate del)
    {
        answer("vk", del, isvkLogin() ? signedIn["vk"].name : string.Empty);
    }

    public static void fbSendInvite(socialDelegate del)
    {
        if (isfbLogin()) sent.Add("fb:invite");
        answer("fb", del, "invite");
    }

    public static void vkGetUserList(socialDelegate del)
    {
        answer("vk", del, isvkLogin() ? signedIn["vk"].friends : string.Empty);
    }

    public static void vkUserMessage(socialDelegate del, string userIds, string message)
    {
        if (isvkLogin()) sent.Add("vk:" + userIds + ":" + message);
        answer("vk", del, userIds);
    }

    public static void vkUsersMessage(socialDelegate del, string userIds, string message)
    {
        vkUserMessage(del, userIds, message);
    }
}
