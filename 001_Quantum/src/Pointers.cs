namespace Quantum {
}
