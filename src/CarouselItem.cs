/*
 * Concrete item type that UpdateItemsPosition looks up on each child.
 */
using UnityEngine;

public class CarouselItem : CarouselItemBase {
}
