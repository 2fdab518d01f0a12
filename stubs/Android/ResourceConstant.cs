// Stand-in for the Android head: an Android build generates this base class of
// src/Resource.Designer.cs; without an Android build it is an empty class, so the file still compiles.
namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
    }
}
