// Stand-in for the Uni2D sprite package: the types the scripts name, as plain data holders.
using UnityEngine;

public class Uni2DSprite : MonoBehaviour { }

public class Uni2DSpriteAnimation { }

public class Uni2DAnimationClip { }

public class Uni2DAnimationFrame { }
