public partial class Pet {
}
