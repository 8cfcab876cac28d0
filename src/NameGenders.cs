/// <summary>
/// Gender options for name generation: male, female, or any.
/// </summary>
public enum NameGenders
{
    Male,
    Female,
    Any
}
