// Stand-in for the iOS in-app purchase plugin: the type only, as the layer only keeps a reference.
public class IAPiOS
{
}
