/*
 * Thirteen component kinds numbered 0 to 12 in declaration order; inserting a member renumbers
 * every one after it.
 */
namespace ZennoVik.Ships.Parts
{
    enum PartComponentType
    {
        Thruster,
        Sprite,
        Graphics,
        BlendSprite,
        AmmoSprites,
        ParticleEffect,
        Turret,
        AmmoStorage,
        AmmoConsumer,
        AmmoConverter,
        CircleCollider,
        PartCrew,
        CrewLocation
    }
}
