/// <summary>
/// An empty class with no fields, methods or behaviour.
/// </summary>
public class FacebookController{
}
