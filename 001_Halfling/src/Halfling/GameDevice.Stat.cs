/*
 * Defines a one-member platform enum and a delegate type taking three floats and returning a
 * float.
 */
namespace Halfling {
    public enum DevicePlatform {
        WindowsDX = 0
    }

    public delegate float EasingFunc(float from, float to, float t);

}
