// Draws Mermaid diagrams for RuleFlow and RuleProgression. Mermaid itself (the npm package) is not
// shipped here: the host loads its script (mermaid.min.js), which sets window.mermaid.
let count = 0;

export function Initialize() {
    window.mermaid.initialize({ startOnLoad: false, securityLevel: "loose" });
}

// Draws the definition into every element of class "mermaid" on the page.
export async function RenderAll(definition) {
    for (const element of document.querySelectorAll(".mermaid")) {
        const { svg } = await window.mermaid.render("mermaid-diagram-" + count++, definition);
        element.innerHTML = svg;
    }
}
