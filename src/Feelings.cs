namespace Feelings {
}
