using Newtonsoft.Json.Linq;

// the SharedTransformers helpers that the models call in extension form
public static class TransformerExtensions {
	/// <summary>
	/// Delegates unchanged, so the null rules of SharedTransformers apply to the extension form
	/// too.
	/// </summary>
	public static T TransformUndefinedToBaseModel<T>(this JToken data) where T : BaseModel, new() {
		return SharedTransformers.TransformUndefinedToBaseModel<T>(data);
	}

	public static string ReverseLocalizedTransformPotRewardType(this SPConstants.PotRewardType potRewardType) {
		return SharedTransformers.ReverseLocalizedTransformPotRewardType(potRewardType);
	}
}
