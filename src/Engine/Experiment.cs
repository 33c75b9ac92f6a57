namespace Engine
{
	public class Experiment
	{
		public string Name { get; set; }
		/// <summary>"Split" (variant from the user id hash) or "NotSplit" (Value is the variant).</summary>
		public string Type { get; set; }
		/// <summary>
		/// Read as the variant only when Type is "NotSplit".
		/// </summary>
		public int Value { get; set; }
		public string Salt { get; set; }
		public string HashMethod { get; set; }
	}
}
