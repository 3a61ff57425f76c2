using Xunit;
public class SmokeTest { [Fact] public void Runs() { Galvilix.Utility.DBG.INFO("x"); } }
