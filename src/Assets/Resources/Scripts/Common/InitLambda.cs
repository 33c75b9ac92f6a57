namespace Common
{
	// A step made of a plain method; it completes when the method returns.
	public class InitLambda : IInitStep
	{
		private readonly System.Action action;

		private InitLambda(string name, System.Action action)
		{
			Name = name;
			this.action = action;
		}

		public string Name { get; private set; }

		public static IInitStep Action(string name, System.Action action)
		{
			return new InitLambda(name, action);
		}

		public void Run(System.Action onComplete)
		{
			action();
			onComplete();
		}
	}
}
