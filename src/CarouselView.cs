/*
 * Carousel with the base behaviour, adding and overriding nothing.
 */
using UnityEngine;

public class CarouselView : CarouselBase {
}
