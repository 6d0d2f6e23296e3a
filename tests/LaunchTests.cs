using Xunit;

public class LaunchTests
{
    [Fact]
    public void FirstStartReachesRegisterSceneAndGuestSignUpOpensTheMenu()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server))
        {
            game.WaitFor("RegisterSceneController");
            game.Do("call RegisterScene RegisterSceneController.GuestLogin");
            game.Do("type guestInputPanel Alice");
            game.Do("call guestInputPanel GuestInputPanel.didTapToContinue");
            game.WaitFor("MenuSceneController");
            Assert.Contains("ws login guest", server.Log);
        }
    }
}
